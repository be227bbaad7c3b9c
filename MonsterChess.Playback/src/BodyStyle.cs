namespace MonsterChess.Playback;

/// <summary>How a monster's body moves.</summary>
public enum BodyStyle
{
    /// <summary>
    /// Bounces as it moves.
    /// </summary>
    Hopper = 0,
    /// <summary>
    /// Drifts above the ground.
    /// </summary>
    Floater = 1,
    /// <summary>
    /// Moves with weight.
    /// </summary>
    Heavy = 2,
    /// <summary>
    /// Sways from side to side.
    /// </summary>
    Swayer = 3,
}
