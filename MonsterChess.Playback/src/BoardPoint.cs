namespace MonsterChess.Playback;

/// <summary>
/// A position on the board plane, in board units, Y down.
/// </summary>
public readonly record struct BoardPoint(double X, double Y)
{
    /// <summary>Point addition.</summary>
    public static BoardPoint operator +(BoardPoint a, BoardPoint b) => new(a.X + b.X, a.Y + b.Y);

    /// <summary>Point difference - the vector from <paramref name="b"/> to <paramref name="a"/>.</summary>
    public static BoardPoint operator -(BoardPoint a, BoardPoint b) => new(a.X - b.X, a.Y - b.Y);

    /// <summary>Scales both components.</summary>
    public static BoardPoint operator *(BoardPoint p, double scale) => new(p.X * scale, p.Y * scale);

    /// <summary>The position <paramref name="t"/> of the way from <paramref name="a"/> to <paramref name="b"/>.</summary>
    public static BoardPoint Lerp(BoardPoint a, BoardPoint b, double t) => a * (1 - t) + b * t;

    /// <summary>The straight-line distance, in the same units.</summary>
    public double DistanceTo(BoardPoint other)
    {
        double dx = other.X - X;
        double dy = other.Y - Y;
        // Euclidean length of the difference; symmetric, and zero for equal points.
        return Math.Sqrt((dx * dx) + (dy * dy));
    }
}
