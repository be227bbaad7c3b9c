/*
 * Checks the battle rules that need no full battle: damage by type chart and weather, the hit-roll
 * range, status durations and pulses, and weather chip. Statuses and weather are run tick by tick
 * through BattleSimulator.BeginTickForTests on a single unit.
 */
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Sim;

public class RulesTests
{
    /// <summary>
    /// The attack value fills the second and fourth stats, and the third and fifth are 100. The
    /// default 160 HP makes one sixteenth exactly 10.
    /// </summary>
    private static UnitSpec Spec(ElementType type, ElementType? type2 = null, int hp = 160, int attack = 100) =>
        new("x", type, type2, new UnitStats(hp, attack, 100, attack, 100, 100, 10, 20, 10, 1),
            new MoveSpec("Tackle", type, 40));

    /// <summary>
    /// The last column is effectiveness in sixteenths: 16 is neutral, 32 double, 64 quadruple, 8
    /// half and 0 immune. Amounts scale from the neutral 60: 120, 240, 30. In weather, 60 becomes
    /// 72 in rain and 48 in sun, and a 120 hit drops to 96 where sandstorm or snow shields the
    /// defender.
    /// </summary>
    [Theory]
    // Attack 100, power 80 and the same-type bonus against defence 100 at a full roll: 60 neutral.
    [InlineData(ElementType.Normal, MoveCategory.Physical, ElementType.Normal, null, Weather.Clear, 60, 16)]
    [InlineData(ElementType.Water, MoveCategory.Special, ElementType.Fire, null, Weather.Clear, 120, 32)]
    [InlineData(ElementType.Water, MoveCategory.Special, ElementType.Fire, ElementType.Rock, Weather.Clear, 240, 64)]
    [InlineData(ElementType.Fire, MoveCategory.Special, ElementType.Water, null, Weather.Clear, 30, 8)]
    [InlineData(ElementType.Normal, MoveCategory.Physical, ElementType.Ghost, null, Weather.Clear, 0, 0)]
    [InlineData(ElementType.Electric, MoveCategory.Special, ElementType.Water, ElementType.Ground, Weather.Clear, 0, 0)]
    // Rain and sun raise or cut water and fire by a fifth; sandstorm shields rock from special
    // moves only, snow shields ice from physical ones only.
    [InlineData(ElementType.Water, MoveCategory.Special, ElementType.Normal, null, Weather.Rain, 72, 16)]
    [InlineData(ElementType.Water, MoveCategory.Special, ElementType.Normal, null, Weather.Sun, 48, 16)]
    [InlineData(ElementType.Water, MoveCategory.Special, ElementType.Rock, null, Weather.Sandstorm, 96, 32)]
    [InlineData(ElementType.Water, MoveCategory.Physical, ElementType.Rock, null, Weather.Sandstorm, 120, 32)]
    [InlineData(ElementType.Fire, MoveCategory.Physical, ElementType.Ice, null, Weather.Snow, 96, 32)]
    [InlineData(ElementType.Fire, MoveCategory.Special, ElementType.Ice, null, Weather.Snow, 120, 32)]
    public void DamageFollowsTheTypeChartAndTheWeather(ElementType moveType, MoveCategory category,
        ElementType defender, ElementType? defender2, Weather weather, int amount, int sixteenths)
    {
        var move = new MoveSpec("m", moveType, 80, category);

        // The attacker shares the move's type, so the same-type bonus is always in play, and the
        // roll of 100 is the full roll.
        var result = DamageCalculator.Compute(Spec(moveType), Spec(defender, defender2), move, 100, weather);

        Assert.Equal(new DamageResult(amount, sixteenths), result);
    }

    [Fact]
    public void HitsRollFrom85To100AndAlwaysDealAtLeastOne()
    {
        // A fixed seed keeps the test repeatable. Over 500 rolls every value from 85 to 100
        // appears, and nothing else does.
        var rng = new DeterministicRandom(1);
        var rolls = Enumerable.Range(0, 500).Select(_ => DamageCalculator.RollFor(rng)).ToHashSet();

        Assert.Equal(Enumerable.Range(85, 16).ToHashSet(), rolls);
        var weak = Spec(ElementType.Normal, attack: 1);
        // Attack 1, power 1 and the lowest roll against a resisting Rock defender would round
        // down, but the result is floored at 1. Typeless damage has the same floor.
        Assert.Equal(1, DamageCalculator.Compute(weak, Spec(ElementType.Rock), new MoveSpec("m", ElementType.Normal, 1), 85).Amount);
        Assert.Equal(1, DamageCalculator.Typeless(weak, 40));
        // A roll of 0 is outside the valid range and throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => DamageCalculator.Compute(weak, weak, weak.BasicAttack, 0));
    }

    /// <summary>
    /// The columns are duration in ticks, damage pulses, and the attack interval while the status
    /// is on. Burn, for example, lasts 180 ticks, which gives 180 / 30 = 6 pulses of 160 / 16 = 10
    /// HP each, so 60 HP is lost.
    /// </summary>
    [Theory]
    // Burn and poison pulse 1/16 of max HP every 30 ticks; paralysis and slow stretch the interval.
    [InlineData(StatusCondition.Burn, ElementType.Fire, 180, 6, 20)]
    [InlineData(StatusCondition.Poison, ElementType.Poison, 180, 6, 20)]
    [InlineData(StatusCondition.Paralysis, ElementType.Electric, 150, 0, 30)]
    [InlineData(StatusCondition.Sleep, null, 90, 0, 20)]
    [InlineData(StatusCondition.Confusion, null, 120, 0, 20)]
    [InlineData(StatusCondition.Slow, null, 90, 0, 26)]
    public void StatusesLastTheirTicksAndSpareTheirOwnType(StatusCondition condition, ElementType? owner,
        int ticks, int pulses, int attackInterval)
    {
        Assert.Equal(ticks, StatusConditions.Duration(condition));
        // A status is immune only to its owning type, and Normal is immune to none of these.
        Assert.Equal(owner is not null, owner is { } type && StatusConditions.IsImmune(Spec(type), condition));
        Assert.False(StatusConditions.IsImmune(Spec(ElementType.Normal), condition));
        var unit = new Unit(0, Team.A, Spec(ElementType.Normal), BoardGeometry.FromOffset(0, 0));
        unit.ApplyStatus(condition);
        Assert.Equal(attackInterval, unit.EffectiveAttackInterval);
        // Once any status is on, even Burn can't be added, so a unit holds only one status at a
        // time.
        Assert.False(unit.CanTakeStatus(StatusCondition.Burn));
        List<BattleEvent> events = [];

        for (var tick = 1; tick <= ticks; tick++)
        {
            BattleSimulator.BeginTickForTests([unit], tick, events);
        }

        // On the last tick of the duration, the status ends and that is the final event.
        Assert.Equal(new StatusEnded(ticks, 0, condition), events[^1]);
        Assert.Equal(pulses, events.OfType<StatusHurt>().Count());
        Assert.Equal(160 - pulses * 10, unit.CurrentHp);
        Assert.Equal(StatusCondition.None, unit.Status);
    }

    /// <summary>
    /// The last column is the HP lost in the first 30 ticks. Sandstorm spares Rock, Ground and
    /// Steel, snow spares Ice, and rain chips nothing.
    /// </summary>
    [Theory]
    [InlineData(Weather.Sandstorm, ElementType.Normal, 400, 2)]
    [InlineData(Weather.Sandstorm, ElementType.Rock, 400, 0)]
    [InlineData(Weather.Sandstorm, ElementType.Ground, 400, 0)]
    [InlineData(Weather.Sandstorm, ElementType.Steel, 400, 0)]
    [InlineData(Weather.Snow, ElementType.Normal, 100, 1)]
    [InlineData(Weather.Snow, ElementType.Ice, 400, 0)]
    [InlineData(Weather.Rain, ElementType.Normal, 400, 0)]
    public void WeatherChipsThoseItDoesNotSuitEvery30Ticks(Weather weather, ElementType type, int maxHp, int chip)
    {
        var unit = new Unit(0, Team.A, Spec(type, hp: maxHp), BoardGeometry.FromOffset(0, 0)) { Weather = weather };
        List<BattleEvent> events = [];

        for (var tick = 1; tick <= 30; tick++)
        {
            BattleSimulator.BeginTickForTests([unit], tick, events);
        }

        Assert.Equal(maxHp - chip, unit.CurrentHp);
        // A chip shows as exactly one WeatherPulsed event, on tick 30.
        Assert.Equal(chip > 0 ? 1 : 0, events.OfType<WeatherPulsed>().Count(e => e.Tick == 30));
    }
}
