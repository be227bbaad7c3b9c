using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Run;

namespace MonsterChess.Meta.Bots;

/// <summary>
/// A strategy that plays a run forward: acts on the current screen.
/// Concrete bots wire this behind the game's real state machine.
/// </summary>
public interface IRunBot
{
    /// <summary>Act on the run's current screen.</summary>
    void Act(RoguelikeRun run);
}
