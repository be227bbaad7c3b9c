using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

public static partial class Targeting
{
    /// <summary>
    /// True when a path through free cells leads up to the target's own cell; the goal may be
    /// occupied, so an adjacent target is reachable.
    /// </summary>
    internal static bool Reachable(Unit self, Unit target, bool[] occupancy) =>
        Pathfinder.NextStep(self.Position, target.Position, occupancy) is not null;
}
