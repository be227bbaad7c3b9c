namespace MonsterChess.Playback;

/// <summary>What a weather leaves on the ground.</summary>
public enum GroundKind
{
    /// <summary>
    /// No ground cover; clear skies use this, with no placement.
    /// </summary>
    None = 0,
    /// <summary>
    /// Left under rain.
    /// </summary>
    Puddles = 1,
    /// <summary>
    /// Left under sunlight.
    /// </summary>
    Dry = 2,
    /// <summary>
    /// Left under a sandstorm.
    /// </summary>
    Sand = 3,
    /// <summary>
    /// Left under snow, the only cover that settles over time.
    /// </summary>
    Snow = 4,
}
