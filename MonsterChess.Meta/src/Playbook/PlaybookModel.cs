using MonsterChess.Content;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Playbook;

/// One step of an evolution line: which species it leaves, what it becomes, and the stones and
/// level that evolution costs.
public sealed record PlaybookStep(
    int FromId, int ToId, IReadOnlyList<(ElementType Type, int Count)> Stones, int Level);

/// A TM's entry, with a summary of its move.
public sealed record PlaybookTm(TmSpec Tm, string Text) : PlaybookBlock;

/// An amulet's entry.
public sealed record PlaybookAmulet(AmuletSpec Amulet) : PlaybookBlock;
