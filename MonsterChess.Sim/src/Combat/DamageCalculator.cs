using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// One resolved hit: the hit points dealt and the type effectiveness behind them.
/// </summary>
public readonly record struct DamageResult(int Amount, int EffectivenessSixteenths);

/// <summary>
/// One formula for every attack in the game: the move's power, the attacker's attack stat, a same-
/// type bonus, the defender's defence stat, the type chart and the weather.
/// </summary>
public static class DamageCalculator
{
    /// <summary>
    /// 3 over 2 is the same-type bonus: numerator 3 when the attacker shares the move's type, 2
    /// otherwise.
    /// </summary>
    private const int StabDenominator = 2;
    /// <summary>
    /// Each type factor is in quarters (4 is neutral), so the product of two is over 16; the extra
    /// 2 comes from the same-type denominator. 2 × 16 = 32.
    /// </summary>
    private const int EffectivenessDenominator = 32;

    public static DamageResult Compute(UnitSpec attacker, UnitSpec defender, MoveSpec move,
        int rollPercent, Weather weather = Weather.Clear)
    {
        // A roll of zero or less would zero or flip the numerator, so it is refused rather than
        // clamped.
        if (rollPercent <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(rollPercent), rollPercent, "Roll must be positive.");
        }

        var primary = TypeChart.Effectiveness(move.Type, defender.Type1);
        // A defender with one type counts as neutral (4 quarters) against the second factor.
        var secondary = defender.Type2 is { } second ? TypeChart.Effectiveness(move.Type, second) : TypeChart.Neutral;
        var effectiveness = primary * secondary;
        // Any zero factor means immunity: zero damage, not the one-point floor applied below.
        if (effectiveness == 0)
        {
            return new DamageResult(0, 0);
        }

        var special = move.IsSpecial;
        var attackStat = special ? attacker.Stats.SpecialAttack : attacker.Stats.Attack;
        var defenceStat = special ? defender.Stats.SpecialDefense : defender.Stats.Defense;
        // Same-type bonus: half again when the attacker shares the move's type.
        var bonusNumerator = attacker.HasType(move.Type) ? 3 : 2;

        var (attackMultiplier, defenceMultiplier) = WeatherRules.Factor(weather, move.Type, defender, special);

        // All factors are multiplied in long before the single division, so no precision is lost
        // to early rounding. Example: attack 100, power 80, bonus 3, effectiveness 16, roll 100,
        // multiplier 1 gives 384,000,000. With defence 100 that is over 200 × 32 × 100 × 1 =
        // 640,000, which is 600.
        var numerator = (long)attackStat * move.Power * bonusNumerator * effectiveness * rollPercent * attackMultiplier;
        var denominator = (long)(100 + defenceStat) * EffectivenessDenominator * 100 * defenceMultiplier;
        var damage = numerator / denominator;
        // Non-immune hits always deal at least 1.
        return new DamageResult((int)Math.Max(1, damage), effectiveness);
    }

    /// <summary>
    /// A strike of no type: the unit's attack scaled by the power against its own defence.
    /// </summary>
    public static int Typeless(UnitSpec unit, int power) =>
        Math.Max(1, unit.Stats.Attack * power / (100 + unit.Stats.Defense));

    /// <summary>
    /// The roll is 85 to 100 inclusive, given that NextInt(16) returns 0..15.
    /// </summary>
    public static int RollFor(DeterministicRandom rng) => SimConstants.MinDamageRollPercent + rng.NextInt(16);
}

/// <summary>
/// The shared arithmetic of landing a blow: an immune target takes none, shields absorb first,
/// and the damage dealt is logged and returned.
/// </summary>
internal static class Hits
{
    public static int Land(Unit target, int amount, int effectiveness, int tick,
        List<BattleEvent> events, Unit? source, bool special, bool blow = false)
    {
        var from = source?.Id ?? -1;
        // Immunity is checked before the shield, so an immune target keeps its shield untouched
        // and gains no energy.
        if (target.ImmuneTicks > 0)
        {
            // Immune: the blow lands for nothing.
            events.Add(new DamageDealt(tick, target.Id, 0, 0, target.CurrentHp, from, special, 0));
            return 0;
        }

        var shieldBefore = target.Shield;
        var hpBefore = target.CurrentHp;
        // The shield soaks first; only what passes it reaches hit points and energy gain.
        amount = target.AbsorbWithShield(amount);
        target.TakeDamage(amount);
        target.GainEnergyFromDamage(amount);
        if (blow)
        {
            target.RegisterBlow();
        }

        // The damage actually dealt, capped by the hit points the target had.
        var dealt = Math.Min(amount, hpBefore);
        events.Add(new DamageDealt(tick, target.Id, amount, effectiveness, target.CurrentHp, from, special, dealt));
        // The shield event is logged only when absorption changed it, and it comes after the
        // damage event.
        if (target.Shield != shieldBefore)
        {
            events.Add(new ShieldChanged(tick, target.Id, target.Shield));
        }

        // The return is capped at the HP the target had, so overkill is not counted as damage
        // dealt.
        return dealt;
    }
}
