using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Content;

/// <summary>
/// A move in battle, as its <see cref="SpellSpec"/> says: the simulator asks it for range, rests, cut,
/// charge, hits, line and flight, and it acts only through the <see cref="SpellContext"/>. A cast and a
/// projectile's strike apply the same effects, to the receivers of its area or to the foes the flight met.
/// </summary>
public sealed class SpellBehaviour(SpellSpec spell) : IBehaviour
{
    public string Id => spell.Id;
    public int? Range => spell.Range;
    public int RestBars => spell.RestBars;
    public int CastCutSixths => spell.CastCutSixths;
    public int ChargeTicks => spell.ChargeTicks;
    public int Hits => spell.Hits;
    public bool Walks => spell.Projectile;
    public bool NeedsLine => spell.NeedsLine || spell.Projectile;

    /// <summary>A spell on its own side never misses.</summary>
    public bool CanMiss => !OnOwnSide;

    public ElementType? DamageType => spell.Power > 0 ? spell.Type : null;

    private bool OnOwnSide => spell.Area is SpellArea.Self or SpellArea.Allies;

    public void Invoke(SpellContext context) => Apply(context, Receivers(context));

    public void Strike(SpellContext context, IReadOnlyList<Unit> victims) => Apply(context, victims);

    private IReadOnlyList<Unit> Receivers(SpellContext context) => spell.Area switch
    {
        SpellArea.TargetAndAdjacent =>
        [
            context.Target,
            .. context.EnemiesOf(context.Caster)
                .Where(foe => foe != context.Target && Hex.Distance(foe.Position, context.Target.Position) == 1),
        ],
        SpellArea.AllEnemies => context.EnemiesOf(context.Caster).ToArray(),
        SpellArea.Self => [context.Caster],
        SpellArea.Allies => context.AlliesOf(context.Caster).ToArray(),
        _ => [context.Target],
    };

    private void Apply(SpellContext context, IReadOnlyList<Unit> receivers)
    {
        var move = new MoveSpec(spell.Name, spell.Type, spell.Power, spell.Category);
        foreach (var unit in receivers)
        {
            if (OnOwnSide) Aid(context, unit);
            else Hurt(context, unit, move);
        }
        // A cast that deals no damage shows whom it reached, unless that is only its caster.
        if (spell.Power == 0 && receivers.Any(unit => unit != context.Caster)) context.Support(receivers);
    }

    private void Hurt(SpellContext context, Unit foe, MoveSpec move)
    {
        if (spell.Power > 0) context.DealDamage(foe, move);
        if (spell.StatusChance > 0) context.ApplyStatus(foe, spell.Status, spell.StatusChance);
        if (spell.StunTicks > 0) context.Stun(foe, move, spell.StunTicks);
        if (spell.DotPower > 0)
            context.ApplyDot(foe, move with { Power = spell.DotPower }, spell.DotPulses, spell.DrainPercent);
        if (spell.BlindChance > 0) context.Blind(foe, spell.BlindChance);
        if (spell.Debuff is { } stat) context.Debuff(foe, stat, spell.DebuffPercent, spell.Id, spell.DebuffTicks);
    }

    private void Aid(SpellContext context, Unit ally)
    {
        if (spell.HealPercent > 0) context.Heal(ally, ally.EffectiveSpec.Stats.MaxHp * spell.HealPercent / 100);
        if (spell.ShieldPoints > 0) context.Shield(ally, spell.ShieldPoints);
        if (spell.ImmuneTicks > 0) context.Immunize(ally, spell.ImmuneTicks);
        if (spell.Cleanses) context.Cleanse(ally);
        if (spell.Buff is { } stat) context.Buff(ally, stat, spell.BuffPercent, spell.Id, spell.BuffTicks);
        if (spell.EmpowerPercent > 0) context.Empower(ally, spell.EmpowerPercent, spell.EmpowerType);
    }
}
