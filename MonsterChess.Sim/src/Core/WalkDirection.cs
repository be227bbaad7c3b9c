namespace MonsterChess.Sim.Core;

/// <summary>
/// Walking direction used by movement.
/// </summary>
public enum WalkDirection
{
    /// <summary>
    /// Values are ordinal; reordering changes any stored direction.
    /// </summary>
    Right,
    Left,
    Up,
    Down,
}
