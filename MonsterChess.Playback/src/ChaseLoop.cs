namespace MonsterChess.Playback;

/// <summary>
/// Where a runner stands along a rectangle, and which way it faces.
/// </summary>
public sealed class ChaseLoop(double left, double top, double right, double bottom)
{
    /// <summary>The rectangle's left edge, in board units.</summary>
    public double Left { get; } = left;

    /// <summary>The rectangle's top edge, in board units.</summary>
    public double Top { get; } = top;

    /// <summary>The rectangle's right edge, in board units.</summary>
    public double Right { get; } = right;

    /// <summary>The rectangle's bottom edge, in board units.</summary>
    public double Bottom { get; } = bottom;

    /// <summary>The full distance round the rectangle, in board units.</summary>
    public double Perimeter => 2 * (Right - Left + (Bottom - Top));

    /// <summary>
    /// The even offset of runner <paramref name="index"/> of <paramref name="count"/>.
    /// </summary>
    public double RunnerOffset(int index, int count) => Perimeter * index / count;

    /// <summary>
    /// The loop <paramref name="gap"/> round a menu's border.
    /// </summary>
    /// <remarks>
    /// The sides are pushed out by the gap plus half the sprite's width, the top by the gap,
    /// and the bottom by the gap plus the sprite's height.
    /// </remarks>
    public static ChaseLoop Around(double left, double top, double right, double bottom, double gap, double spriteWidth, double spriteHeight) => new(
            left - gap - (spriteWidth / 2),
            top - gap,
            right + gap + (spriteWidth / 2),
            bottom + gap + spriteHeight);

    /// <summary>
    /// Where a runner standing at <paramref name="distance"/> is, and the unit vector it faces.
    /// </summary>
    /// <param name="distance">Measured from the top-left corner along the top edge first, in board units.</param>
    public (BoardPoint, BoardPoint) At(double distance)
    {
        double horizontal = Right - Left;
        double vertical = Bottom - Top;
        // The % operator keeps the sign of the dividend, so negative distances are folded back
        // into 0 to Perimeter below; a zero perimeter yields NaN.
        double along = distance % Perimeter;
        if (along < 0)
        {
            along += Perimeter;
        }

        // Edges are taken clockwise on a Y-down plane: top left to right, right side down, bottom
        // right to left, left side up.
        if (along < horizontal)
        {
            return (new(Left + along, Top), new(1, 0));
        }
        along -= horizontal;
        if (along < vertical)
        {
            return (new(Right, Top + along), new(0, 1));
        }
        along -= vertical;
        if (along < horizontal)
        {
            return (new(Right - along, Bottom), new(-1, 0));
        }
        along -= horizontal;
        return (new(Left, Bottom - along), new(0, -1));
    }
}
