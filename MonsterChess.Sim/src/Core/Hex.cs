namespace MonsterChess.Sim.Core;

/// <summary>
/// A hex, pointy-top, axial coordinates.
/// </summary>
/// <remarks>
/// Only two of the three coordinates are stored (Q + R + S == 0).
/// </remarks>
/// <param name="Q">Column.</param>
/// <param name="R">Row.</param>
public readonly record struct Hex(int Q, int R)
{
    /// <summary>
    /// Third coordinate.
    /// </summary>
    /// <remarks>
    /// Redundant.
    /// </remarks>
    public int S => -Q - R;

    /// <summary>
    /// One of the six neighbors, by <see cref="NeighborOffsets"/> index.
    /// </summary>
    /// <param name="index">Direction, 0 through 5.</param>
    /// <returns>
    /// The neighbor hex.
    /// </returns>
    public Hex Neighbor(int index) => this + NeighborOffsets[index];

    /// <summary>
    /// Adding offsets keeps Q + R + S == 0, so S stays consistent without being stored.
    /// </summary>
    public static Hex operator +(Hex a, Hex b) => new(a.Q + b.Q, a.R + b.R);
    public static Hex operator -(Hex a, Hex b) => new(a.Q - b.Q, a.R - b.R);

    /// <summary>
    /// How many steps apart.
    /// </summary>
    /// <param name="a">One hex.</param>
    /// <param name="b">The other.</param>
    /// <returns>
    /// The number of steps between a and b.
    /// </returns>
    /// <remarks>
    /// Half the summed absolute coordinate differences.
    /// </remarks>
    public static int Distance(Hex a, Hex b)
    {
        Hex d = a - b;
        // Each of Q, R and S moves by the step count along a shortest path, so the sum is always
        // even: (2,-1) from the origin gives (2+1+1)/2 = 2.
        return (Math.Abs(d.Q) + Math.Abs(d.R) + Math.Abs(d.S)) / 2;
    }

    /// <summary>
    /// The offsets of the six neighbors, in direction order.
    /// </summary>
    public static IReadOnlyList<Hex> NeighborOffsets { get; } =
    [
        new(+1, 0),
        new(+1, -1),
        new(0, -1),
        new(-1, 0),
        new(-1, +1),
        new(0, +1),
    ];
}
