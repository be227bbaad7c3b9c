using MonsterChess.Meta.Run;

namespace MonsterChess.Meta.Saves;

/// <summary>The outcome of resuming a saved run: the run, or the error that stopped it.</summary>
public sealed record ResumeOutcome(RoguelikeRun Run, string? Error);
