using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

public static partial class BattleSimulator
{
    /// <summary>
    /// One unit's turn.  A stunned or sleeping unit does nothing, and a live
    /// channel runs alone.  A unit that can transform does so on a full meter.
    /// Otherwise it takes its target and, with its attack ready, casts the
    /// move it picked or strikes in range; paralysis may skip that action and
    /// confusion may turn it on itself.  With its move ready it walks: toward
    /// a cell its pending move can be cast from, else toward a target out of
    /// range.  Random draws come in that order: paralysis, confusion, then
    /// those of the cast or attack.
    /// </summary>
    private static void Act(Unit unit, List<Unit> units, bool[] occupancy, Projectiles projectiles,
        int tick, List<BattleEvent> events, DeterministicRandom rng)
    {
        if (unit.StunTicks > 0 || unit.Status == StatusCondition.Sleep)
        {
            return;
        }
        if (unit.Channel != null)
        {
            Channel(unit, units, occupancy, projectiles, tick, events, rng);
            return;
        }
        if (unit.Spec.TransformInto != null && !unit.Transformed && unit.IsEnergyFull)
        {
            // The cast comes first, so a replay opens the transform's cast before the new form
            // shows on the same tick.
            events.Add(new SpellCast(tick, unit.Id, SimConstants.TransformSpellId));
            unit.Transform();
            events.Add(new UnitTransformed(tick, unit.Id, unit.Spec.SpeciesId,
                unit.Spec.Stats.MaxHp, unit.Spec.Stats.EnergyMax));
            // The transformation takes its own time: the unit neither acts nor moves meanwhile.
            unit.AttackCooldown = SimConstants.TransformTicks;
            unit.MoveCooldown = SimConstants.TransformTicks;
            return;
        }
        Unit? target = Targeting.Acquire(unit, units, occupancy);
        if (target is null)
        {
            return;
        }
        bool inRange = Hex.Distance(unit.Position, target.Position) <= unit.Spec.Stats.Range;
        // Set when a picked move cannot be cast from here: the free cell nearest the unit it can
        // be cast from. The move stays pending meanwhile.
        Hex? castFrom = null;
        if (unit.AttackCooldown == 0)
        {
            IBehaviour? move = unit.PickMove();
            bool casts = move != null && CanCastFrom(move, unit.Position, target);
            if (move != null && !casts)
            {
                castFrom = Pathfinder.NearestFree(unit.Position, occupancy, cell => CanCastFrom(move, cell, target));
            }
            // With no cell to cast from, the unit falls back to its basic attack.
            bool attacks = !casts && castFrom is null && inRange;
            if (casts || attacks)
            {
                if (unit.Status == StatusCondition.Paralysis && rng.Chance(SimConstants.ParalysisSkipPercent))
                {
                    events.Add(new TurnSkipped(tick, unit.Id));
                    unit.AttackCooldown = unit.EffectiveAttackInterval;
                }
                else if (unit.Status == StatusCondition.Confusion && rng.Chance(SimConstants.ConfusionSelfHitPercent))
                {
                    // The condition is named before its hit, so the hit reads as the confusion's.
                    events.Add(new StatusHurt(tick, unit.Id, StatusCondition.Confusion));
                    Hits.Land(unit, DamageCalculator.Typeless(unit.EffectiveSpec, SimConstants.ConfusionSelfHitPower),
                        16, tick, events, null, false);
                    unit.AttackCooldown = unit.EffectiveAttackInterval;
                }
                else if (attacks)
                {
                    Attack(unit, target, units, projectiles, tick, events, rng);
                }
                else if (move!.ChargeTicks > 0)
                {
                    // Channel fires the cast once the charge has run out.
                    unit.Channel = move;
                    unit.ChannelCharging = true;
                    unit.ChannelTicks = move.ChargeTicks;
                    events.Add(new SpellCharging(tick, unit.Id, move.Id, move.ChargeTicks));
                }
                else if (Cast(unit, move, target, units, projectiles, tick, events, rng) && move.Hits > 1)
                {
                    // The first hit has landed; Channel lands the rest.
                    unit.Channel = move;
                    unit.ChannelCharging = false;
                    unit.ChannelHit = 2;
                    unit.ChannelTicks = SimConstants.ChargedHitInterval;
                }
                return;
            }
        }
        if (unit.MoveCooldown == 0 && (castFrom is not null || !inRange))
        {
            // Consecutive failed steps count toward a retarget; any step resets the count.
            unit.StuckTicks = Step(unit, castFrom ?? target.Position, occupancy, tick, events)
                ? 0
                : unit.StuckTicks + 1;
        }
    }

    /// <summary>
    /// Whether the move reaches the target from the cell: within its range (none places no
    /// limit) and, when it needs one, on a straight walk line.
    /// </summary>
    private static bool CanCastFrom(IBehaviour move, Hex from, Unit target) =>
        (move.Range is not { } range || Hex.Distance(from, target.Position) <= range)
        && (!move.NeedsLine || WalkPath.DirectionTo(from, target.Position) != null);
}
