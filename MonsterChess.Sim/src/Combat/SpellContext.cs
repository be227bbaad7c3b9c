using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// Everything one effect invocation touches: who is casting, every unit, and the battle log.
/// </summary>
public sealed class SpellContext
{
    private readonly List<BattleEvent> events;
    private readonly DeterministicRandom rng;

    public SpellContext(
        Unit caster,
        IReadOnlyList<Unit> units,
        int tick,
        List<BattleEvent> events,
        Unit target,
        DeterministicRandom rng,
        int damagePercent = 100)
    {
        Caster = caster;
        Units = units;
        Tick = tick;
        this.events = events;
        Target = target;
        this.rng = rng;
        DamagePercent = damagePercent;
    }

    public Unit Caster { get; }
    public IReadOnlyList<Unit> Units { get; }
    public int Tick { get; }

    /// <summary>The percent scaling every hit this context deals.</summary>
    public int DamagePercent { get; }

    /// <summary>The unit this effect was aimed at.</summary>
    public Unit Target { get; }

    /// <summary>Every living unit on the other side of the battle.</summary>
    public IEnumerable<Unit> EnemiesOf(Unit unit)
    {
        for (var i = 0; i < Units.Count; i++)
        {
            var candidate = Units[i];
            if (candidate.Alive && candidate.Team != unit.Team)
            {
                yield return candidate;
            }
        }
    }

    /// <summary>Every foe standing next to the unit.</summary>
    public IEnumerable<Unit> AdjacentEnemies(Unit unit)
    {
        foreach (var enemy in EnemiesOf(unit))
        {
            if (Hex.Distance(unit.Position, enemy.Position) == 1)
            {
                yield return enemy;
            }
        }
    }

    /// <summary>Every living unit on the unit's own side, itself included.</summary>
    public IEnumerable<Unit> AlliesOf(Unit unit)
    {
        for (var i = 0; i < Units.Count; i++)
        {
            var candidate = Units[i];
            if (candidate.Alive && candidate.Team == unit.Team)
            {
                yield return candidate;
            }
        }
    }

    /// <summary>Who the aid landed on, for a cast that reaches more than its caster.</summary>
    public void Support(IReadOnlyList<Unit> receivers)
    {
        var ids = new int[receivers.Count];
        for (var i = 0; i < ids.Length; i++)
        {
            ids[i] = receivers[i].Id;
        }

        events.Add(new SpellTargets(Tick, Caster.Id, ids));
    }

    /// <summary>
    /// Every damaging spell's single point of truth: a MOVE's power and element through the
    /// caster's own attack or special attack, the target's defence, the type chart, the weather
    /// and the damage percent - one formula, one place to change it.
    /// </summary>
    public int DealDamage(Unit target, MoveSpec move)
    {
        var strike = DamageCalculator.Compute(Caster.EffectiveSpec, target.EffectiveSpec, move,
            DamageCalculator.RollFor(rng), Caster.Weather);
        // The percent scales after the one-point floor, so a low percent can bring the hit down to
        // 0.
        var amount = strike.Amount * DamagePercent / 100;
        return Hits.Land(target, amount, strike.EffectivenessSixteenths, Tick, events, Caster, move.IsSpecial, blow: true);
    }

    public void Heal(Unit unit, int amount)
    {
        var healed = unit.Heal(amount);
        if (healed > 0)
        {
            events.Add(new UnitHealed(Tick, unit.Id, healed, unit.CurrentHp));
        }
    }

    /// <summary>
    /// A stun carried by a move: a unit immune to the move's type is not stunned.
    /// </summary>
    public void Stun(Unit unit, MoveSpec move, int ticks)
    {
        var spec = unit.EffectiveSpec;
        // Uses the same quarter-based product as DamageCalculator; zero means the unit is immune
        // to the move's type.
        var effectiveness = TypeChart.Effectiveness(move.Type, spec.Type1)
                            * (spec.Type2 is { } type ? TypeChart.Effectiveness(move.Type, type) : TypeChart.Neutral);
        if (effectiveness == 0)
        {
            return;
        }

        unit.Stun(ticks);
        events.Add(new UnitStunned(Tick, unit.Id, unit.StunTicks));
    }

    /// <summary>
    /// Damage over time: the pulse's damage is computed once here, and a unit immune to its
    /// type takes none.
    /// </summary>
    public void ApplyDot(Unit unit, MoveSpec pulse, int pulses, int drainPercent = 0)
    {
        // Damage is rolled once at application, so every pulse repeats the same amount and weather
        // is fixed at cast time.
        var strike = DamageCalculator.Compute(
            Caster.EffectiveSpec,
            unit.EffectiveSpec,
            pulse,
            DamageCalculator.RollFor(rng),
            Caster.Weather);
        if (strike.EffectivenessSixteenths == 0)
        {
            return;
        }

        unit.ApplyDot(pulse.Type, strike.Amount, strike.EffectivenessSixteenths, pulses, Caster, drainPercent, pulse.IsSpecial);
        events.Add(new DotApplied(Tick, unit.Id, pulse.Type, pulses));
    }

    public void ApplyStatus(Unit unit, StatusCondition condition, int chance)
    {
        // A chance of 100 or more skips the roll entirely. An ineligible unit logs a resist
        // without any roll being taken.
        if (!unit.CanTakeStatus(condition) || (chance < 100 && !rng.Chance(chance)))
        {
            events.Add(new StatusResisted(Tick, unit.Id, condition));
            return;
        }

        unit.ApplyStatus(condition, Caster);
        events.Add(new StatusApplied(Tick, unit.Id, condition, unit.StatusTicks));
    }

    /// <summary>
    /// Blinds the unit with the given chance.
    /// </summary>
    public void Blind(Unit unit, int chance)
    {
        unit.Blind(chance);
        events.Add(new UnitBlinded(Tick, unit.Id, unit.BlindChance));
    }

    /// <summary>
    /// Empowers the unit by the percent, optionally for one element.
    /// </summary>
    public void Empower(Unit unit, int percent, ElementType? type)
    {
        unit.Empower(percent, type);
        events.Add(new UnitEmpowered(Tick, unit.Id, percent, type));
    }

    public void Shield(Unit unit, int points)
    {
        if (unit.GrantShield(points))
        {
            events.Add(new ShieldChanged(Tick, unit.Id, unit.Shield));
        }
    }

    /// <summary>
    /// Makes the unit immune to damage for the given ticks.
    /// </summary>
    public void Immunize(Unit unit, int ticks)
    {
        unit.Immunize(ticks);
        events.Add(new UnitImmune(Tick, unit.Id, unit.ImmuneTicks));
    }

    public void Cleanse(Unit unit)
    {
        if (unit.Cleanse())
        {
            events.Add(new StatusCleared(Tick, unit.Id));
        }
    }

    /// <summary>
    /// The event records the value the unit reports as applied, which may differ from the percent
    /// requested.
    /// </summary>
    public void Buff(Unit unit, BuffStat stat, int percent, string source, int ticks)
    {
        var applied = unit.Buff(stat, percent, source, ticks);
        events.Add(new UnitBuffed(Tick, unit.Id, stat, applied));
    }

    public void Debuff(Unit unit, BuffStat stat, int percent, string source, int ticks)
    {
        // Logged as a UnitBuffed event, like Buff, with the applied value.
        var applied = unit.Debuff(stat, percent, source, ticks);
        events.Add(new UnitBuffed(Tick, unit.Id, stat, applied));
    }
}
