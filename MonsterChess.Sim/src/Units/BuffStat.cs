namespace MonsterChess.Sim.Units;

/// <summary>
/// A temporary buff's stat.
/// </summary>
public enum BuffStat
{
    /// <summary>
    /// Values are ordinal; reordering changes any stored buff stat.
    /// </summary>
    Attack,
    Defense,
    AttackSpeed,
}
