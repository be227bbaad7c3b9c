using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// How a unit picks whom to go after (GDD §§3.2a, 3.3): the nearest live enemy it can
/// reach, the species it hunts first, and someone else once it has been stuck on its
/// current target for too long.
/// </summary>
public static partial class Targeting
{
    /// <summary>
    /// Who to walk at. Keeps the current target while it is alive and the unit is not
    /// stuck; otherwise picks a new one and resets the stuck count.
    /// </summary>
    public static Unit Acquire(Unit self, IReadOnlyList<Unit> units, bool[]? occupancy = null)
    {
        // A target that died or was never set is replaced at once; the stuck count alone never
        // drops a live target before it reaches 30.
        var target = self.Target;
        if (target is null || !target.Alive)
        {
            // §3.2c: a hunter goes for its own prey first; if there is none, it takes
            // whoever is nearest.
            Lock(self, FindTarget(self, units, occupancy, hunted: self.Spec.Hunts) ?? FindTarget(self, units, occupancy));
        }
        else if (self.StuckTicks >= SimConstants.StuckTicksBeforeRetarget)
        {
            // Stuck too long on this target: try anyone else, and keep this one if
            // nobody else is left (§3.2c).
            Lock(self, FindTarget(self, units, occupancy, except: self.Target) ?? self.Target);
        }
        // Can be null when no live enemy remains; callers must handle a unit with nothing to
        // chase.
        return self.Target;
    }

    /// <summary>
    /// Every retarget zeroes the stuck count, even when the same unit is locked again, so a lone
    /// target is re-checked only after another 30 stuck ticks.
    /// </summary>
    private static void Lock(Unit self, Unit? target) { self.Target = target; self.StuckTicks = 0; }

    /// <summary>
    /// The next target: nearest live unit of the other team. With occupancy, the nearest
    /// it has a path to, falling back to the nearest outright (GDD §4.1).
    /// </summary>
    public static Unit? FindTarget(Unit self, IReadOnlyList<Unit> units,
        bool[]? occupancy = null, Unit? except = null, string? hunted = null)
    {
        Unit? best = null;
        var bestDistance = int.MaxValue;
        var bestReachable = false;
        foreach (var candidate in units)
        {
            // Skips the excluded unit by reference, so only that instance is passed over; another
            // unit sharing its id would still count.
            if (!candidate.Alive || candidate.Team == self.Team || candidate.Id == self.Id || candidate == except)
                continue;
            if (hunted is not null && candidate.Spec.SpeciesId != hunted) continue; // §3.2c
            var distance = Hex.Distance(self.Position, candidate.Position);
            // Without occupancy every candidate counts as reachable, so the choice is plain
            // nearest-then-lowest-id.
            var reachable = occupancy is null || Reachable(self, candidate, occupancy);
            // §3.2a: reachable prey beats unreachable prey; within each class,
            // nearest; ties broken by the lower unit id so the order is total
            // (deterministic, §3.1; Dictionary enumeration order isn't).
            if (best is null
                || (reachable != bestReachable
                    ? reachable
                    : distance < bestDistance || (distance == bestDistance && candidate.Id < best.Id)))
            {
                best = candidate;
                bestDistance = distance;
                bestReachable = reachable;
            }
        }
        // Null when no live unit of another team passes the filters, including when hunted names a
        // species with none left.
        return best;
    }
}
