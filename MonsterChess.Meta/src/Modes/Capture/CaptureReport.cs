using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Modes.Capture;

/// <summary>A finished catch battle: every roll, and what stuck.</summary>
public sealed record CaptureReport(
    IReadOnlyList<int> Caught,
    IReadOnlyList<int> Escaped,
    IReadOnlyList<CaptureRoll> Captures) : ModeReport
{
    /// <summary>The caught species that were rolled shiny.</summary>
    public IReadOnlyList<int> ShinyCaught { get; init; } = Array.Empty<int>();

    /// <summary>The caught species that landed on the board, in catch order.</summary>
    public IReadOnlyList<int> CaughtOnBoard =>
        Captures.Where(c => c.LandsAt is BoardLocation).Select(c => c.SpeciesId).ToArray();
}

/// <summary>One catch in battle: the enemy plus everything it needs to be drawn in the playback.</summary>
public sealed record CaptureRoll(
    int EnemyIndex,
    int SpeciesId,
    Hex At,
    int Tick,
    bool Caught,
    Location? LandsAt = null,
    BallKind Kind = BallKind.Poke);
