using System.Linq;
using MonsterChess.Content;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Run;

/// <summary>
/// The game-mode seam. This interface is the entire contract the run needs from a mode:
/// start a battle from the current state, and resolve its result back.
/// </summary>
public interface IRunMode
{
    /// <summary>
    /// Prepare the next battle from the run's current state, or null when the mode can't start
    /// one; <paramref name="result"/> carries the refusal reason for the HUD to show.
    /// </summary>
    PreparedBattle? TryStartBattle(out IntentResult result);

    /// <summary>Apply a finished battle's outcome to the run.</summary>
    BattleReport ResolveBattle(BattleResult result);
}
