using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

public static partial class BattleSimulator
{
    private static void Act(Unit unit, List<Unit> units, bool[] occupancy, Projectiles projectiles,
        int tick, List<BattleEvent> events, DeterministicRandom rng)
    {
        // TODO(issue 2): the unit's turn.
    }
}
