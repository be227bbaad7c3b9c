namespace MonsterChess.Playback;

/// <summary>
/// Where a hint arrow's sprite is pinned along its bench.
/// </summary>
public static class BenchArrows
{
    /// <summary>The clear space between the arrow and the cell it points at, in pixels.</summary>
    public const float Gap = 4f;

    /// <summary>
    /// The arrow sprite's centre X along its bench.
    /// </summary>
    /// <remarks>
    /// The centre sits half a <paramref name="columnStep"/>, plus <see cref="Gap"/>, plus half the sprite's
    /// <paramref name="side"/> away from <paramref name="endHexCentreX"/>, on the side given by
    /// <paramref name="direction"/> (-1 or +1). It is then clamped so the whole sprite stays between
    /// <paramref name="minLeft"/> and <paramref name="maxRight"/>.
    /// </remarks>
    public static float CentreX(float endHexCentreX, float columnStep, float side, int direction, float minLeft, float maxRight)
    {
        // With direction +1, columnStep 20, side 16: centre is endHexCentreX + 10 + 4 + 8, so the
        // sprite's near edge sits Gap beyond the cell's half-step.
        float centre = endHexCentreX + direction * (columnStep / 2f + Gap + side / 2f);
        // The clamp bounds assume maxRight - minLeft is at least side; a narrower bench makes the
        // minimum exceed the maximum and Math.Clamp throws.
        return Math.Clamp(centre, minLeft + side / 2f, maxRight - side / 2f);
    }
}
