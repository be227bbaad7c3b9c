namespace MonsterChess.Sim.Types;

/// <summary>
/// Move category: Physical, Special or Status.
/// </summary>
public enum MoveCategory
{
    /// <summary>
    /// Values are ordinal; reordering changes any stored category.
    /// </summary>
    Physical,
    Special,
    Status,
}
