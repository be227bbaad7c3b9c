using System.Text.Json.Nodes;
using MonsterChess.Content;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Battle;

namespace MonsterChess.Meta.Modes;

/// <summary>
/// A mode's own state and rules riding on one run: the run calls these hooks at fixed points, and
/// a mode overrides the ones it needs. The defaults add nothing.
/// </summary>
public abstract class ModeExtension
{
    protected ModeExtension(RoguelikeRun run) => Run = run;

    /// <summary>The run this extension belongs to.</summary>
    protected RoguelikeRun Run { get; }

    /// <summary>The starter is chosen: called in Begin, after the shop is built and before the start's loadout.</summary>
    internal virtual void StarterChosen() { }

    /// <summary>A battle is starting; the pending battle is already stored.</summary>
    internal virtual void BattleStarting() { }

    /// <summary>The item a stone visitor's ware stands for in this mode, or null when the mode has no such ware.</summary>
    internal virtual BoardItem? WareItem(StoneWare ware) => null;

    /// <summary>The ball the crafter makes in this mode, or null.</summary>
    internal virtual BoardItem? CraftBall(BallKind kind) => null;

    /// <summary>The ball a loadout line grants, or null to grant nothing.</summary>
    internal virtual BoardItem? LoadoutBall(LoadoutItem item) => null;

    /// <summary>Takes an item the run can't hold itself; false when the mode can't hold it either.</summary>
    internal virtual bool Grant(BoardItem item) => false;

    /// <summary>Adds the mode's own drops to a finished battle's.</summary>
    internal virtual void AddDrops(BattleResult result, IReadOnlyList<DeathSite> sites, List<BoardItem> drops) { }

    /// <summary>The mode's state for a snapshot, or null when it has none.</summary>
    internal virtual JsonObject? WriteSnapshot() => null;

    /// <summary>Restores the mode's state; called after the run's phase is restored.</summary>
    internal virtual void ReadSnapshot(JsonObject state) { }

    /// <summary>The mode's part of the run digest, or null.</summary>
    internal virtual string? Digest() => null;

    /// <summary>
    /// The mode's side of a finished battle, while the phase is still Battle and the pending battle
    /// still set; null when the mode has nothing to report.
    /// </summary>
    internal virtual ModeReport? Resolve(BattleResult result) => null;
}

/// <summary>What a mode adds to a battle report.</summary>
public abstract record ModeReport
{
    /// <summary>Levels gained through the mode's own rewards.</summary>
    public IReadOnlyList<LevelUp> LevelUps { get; init; } = [];
}
