namespace MonsterChess.Playback;

/// <summary>The raised and lowered stats an actor shows.</summary>
[Flags]
public enum BuffFlags
{
    /// <summary>
    /// Values are single bits so raises and drops can be combined.
    /// </summary>
    None = 0,
    /// <summary>
    /// Raised stats take the low three bits.
    /// </summary>
    Attack = 1,
    /// <summary>
    /// Raised defence.
    /// </summary>
    Defense = 2,
    /// <summary>
    /// Raised attack speed.
    /// </summary>
    AttackSpeed = 4,
    /// <summary>
    /// Lowered stats take the next three bits, each the raise shifted up by three.
    /// </summary>
    AttackDown = 8,
    /// <summary>
    /// Lowered defence.
    /// </summary>
    DefenseDown = 16,
    /// <summary>
    /// Lowered attack speed.
    /// </summary>
    AttackSpeedDown = 32,
}
