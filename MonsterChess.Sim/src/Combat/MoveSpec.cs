using MonsterChess.Sim.Types;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// A damaging move: the element it comes in, its power, and whether it strikes with the
/// attack or the special attack stat.
/// </summary>
public sealed record MoveSpec(
    string Name,
    ElementType Type,
    int Power,
    MoveCategory Category = MoveCategory.Physical)
{
    /// <summary>
    /// Anything not Special, Physical included, uses the attack and defence stats.
    /// </summary>
    public bool IsSpecial => Category == MoveCategory.Special;
}
