namespace MonsterChess.Sim.Units;

/// <summary>
/// A unit's status condition.
/// </summary>
public enum StatusCondition
{
    /// <summary>
    /// Zero, so a default condition means no status.
    /// </summary>
    None,

    /// <summary>Lasts 180 ticks, dealing max/16 every 30 ticks while in effect.</summary>
    Burn,

    /// <summary>Lasts 180 ticks, dealing max/16 every 30 ticks while in effect.</summary>
    Poison,

    /// <summary>Lasts 150 ticks: slow 50% and 25% of actions skipped.</summary>
    Paralysis,

    /// <summary>Lasts 90 ticks.</summary>
    Sleep,

    /// <summary>Lasts 120 ticks; hits itself with 40 power at probability 33%.</summary>
    Confusion,

    /// <summary>Lasts 90 ticks.</summary>
    Slow,
}
