namespace MonsterChess.Playback;

/// <summary>Which kind of kick a tile gives.</summary>
public enum KickKind
{
    /// <summary>
    /// A tile kicked by an ordinary movement step.
    /// </summary>
    Step = 0,
    /// <summary>
    /// A tile kicked by a landing.
    /// </summary>
    Landing = 1,
}
