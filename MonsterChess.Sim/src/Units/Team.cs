namespace MonsterChess.Sim.Units;

/// <summary>
/// The team a unit battles for.
/// </summary>
public enum Team
{
    /// <summary>
    /// Explicit values keep A as the default of a zeroed field.
    /// </summary>
    A = 0,
    B = 1,
}
