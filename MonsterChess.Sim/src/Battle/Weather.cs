namespace MonsterChess.Sim.Battle;

/// <summary>
/// The weather for one combat: Clear disables every weather effect.
/// </summary>
public enum Weather
{
    /// <summary>
    /// Zero, so a default weather value is Clear and applies no effects.
    /// </summary>
    Clear,
    Rain,
    Sun,
    Sandstorm,
    Snow,
}
