namespace MonsterChess.Sim.Core;

/// <summary>
/// Where a walk reaches: up to four steps in each of four directions.
/// </summary>
/// <remarks>
/// Right is +q and Left is -q, one hex a step. Up and Down follow the zigzag between two neighbor
/// rows: Up heads toward +r, Down toward -r.
/// </remarks>
public static class WalkPath
{
    /// <summary>The most steps a walk takes.</summary>
    public const int Length = 4;

    /// <summary>
    /// The squares each step can land on, one entry per step, the off-board ones dropped.
    /// </summary>
    /// <param name="from">The start.</param>
    /// <param name="direction">Which of the four.</param>
    /// <returns>
    /// One entry per step, holding that step&apos;s hexes on the board; it stops at the first step
    /// with none left.
    /// </returns>
    /// <remarks>
    /// The straight directions are one hex a step. Up and Down land on two hexes on odd steps and
    /// on the one straight between them on even steps.
    /// </remarks>
    public static IReadOnlyList<IReadOnlyList<Hex>> Steps(Hex from, WalkDirection direction)
    {
        var steps = new List<IReadOnlyList<Hex>>(Length);
        for (int k = 1; k <= Length; k++)
        {
            // At most two hexes land on one step, so two is the capacity needed.
            var hexes = new List<Hex>(2);
            foreach (Hex h in StepHexes(from, direction, k))
            {
                if (!BoardGeometry.IsInside(h))
                    continue;
                hexes.Add(h);
            }
            // An odd step keeps going while either of its two hexes is on the board, so a walk can
            // run along an edge with only one hex per step.
            if (hexes.Count == 0)
                break;
            steps.Add(hexes);
        }
        return steps;
    }

    /// <summary>
    /// The direction whose walk reaches a hex.
    /// </summary>
    /// <param name="from">The start.</param>
    /// <param name="target">The hex to reach.</param>
    /// <returns>
    /// The first direction whose steps include target, or null when none does.
    /// </returns>
    public static WalkDirection? DirectionTo(Hex from, Hex target)
    {
        // Order sets priority: Right and Left win over Up and Down when more than one walk reaches
        // the target.
        foreach (WalkDirection direction in Directions)
        {
            // Rebuilds each walk from scratch; this is cheap because a walk holds at most six
            // hexes.
            foreach (IReadOnlyList<Hex> step in Steps(from, direction))
            {
                foreach (Hex h in step)
                {
                    if (h == target)
                        return direction;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The direction nearest a hex off the four lines.
    /// </summary>
    /// <param name="from">The start.</param>
    /// <param name="target">The hex to point at.</param>
    /// <returns>
    /// Right or Left when target lies more nearly level with from, Up or Down otherwise.
    /// </returns>
    /// <remarks>
    /// Compares |2q + r| against |r| times the square root of three, both squared to stay in
    /// integers; ties go to Right or Left.
    /// </remarks>
    public static WalkDirection Nearest(Hex from, Hex target)
    {
        Hex d = target - from;
        // For a pointy-top hex, 2q + r is proportional to the horizontal offset and r times the
        // square root of three to the vertical one.
        long level = 2 * (long)d.Q + d.R;
        // Squaring removes the irrational factor: d = (1, 1) gives level 3, 9 >= 3, so Right.
        if (level * level >= 3 * (long)d.R * d.R)
            return level >= 0 ? WalkDirection.Right : WalkDirection.Left;
        // With the equal case taken above, d.R can't be zero here, so the sign always picks one
        // direction.
        return d.R > 0 ? WalkDirection.Up : WalkDirection.Down;
    }

    private static readonly WalkDirection[] Directions =
    [
        WalkDirection.Right,
        WalkDirection.Left,
        WalkDirection.Up,
        WalkDirection.Down,
    ];

    private static IEnumerable<Hex> StepHexes(Hex from, WalkDirection direction, int k)
    {
        switch (direction)
        {
            case WalkDirection.Right:
                yield return from + new Hex(k, 0);
                break;
            case WalkDirection.Left:
                yield return from + new Hex(-k, 0);
                break;
            default:
                // The offset of two steps, then the two hexes an odd step lands on.
                (Hex pair, Hex first, Hex second) = direction switch
                {
                    WalkDirection.Up => (new Hex(-1, 2), new Hex(-1, 1), new Hex(0, 1)),
                    _ => (new Hex(1, -2), new Hex(0, -1), new Hex(1, -1)),
                };
                // Each two steps advance by pair: k = 3 Up gives straight = from + (-1, 2), then
                // (-2, 3) and (-1, 3).
                Hex straight = from + new Hex(pair.Q * (k / 2), pair.R * (k / 2));
                if (k % 2 == 0)
                    yield return straight;
                else
                {
                    // The two odd-step hexes are the neighbors of both straight and straight +
                    // pair, which makes the zigzag.
                    yield return straight + first;
                    yield return straight + second;
                }
                break;
        }
    }
}
