using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

/// <summary>What a fight holds before it starts: enemy count, level, gold and element types.</summary>
public sealed record BattlePreview(
    int Enemies,
    int Level,
    int Gold,
    IReadOnlyList<ElementType> Types);
