namespace MonsterChess.Playback;

/// <summary>How well a hit landed.</summary>
public enum Effectiveness
{
    /// <summary>
    /// The hit does nothing.
    /// </summary>
    Immune = 0,
    /// <summary>
    /// The hit lands weaker.
    /// </summary>
    Resisted = 1,
    /// <summary>
    /// The hit lands as normal.
    /// </summary>
    Neutral = 2,
    /// <summary>
    /// The hit lands stronger.
    /// </summary>
    Super = 3,
    /// <summary>
    /// Comes after the strengths, so it is not one step on that scale.
    /// </summary>
    Miss = 4,
}
