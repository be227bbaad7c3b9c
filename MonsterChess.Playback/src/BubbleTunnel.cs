using System.Numerics;

namespace MonsterChess.Playback;

/// <summary>
/// Membership of a signpost body united with its talk bubble.
/// </summary>
/// <remarks>
/// A point belongs if it lies in either box, or inside the convex hull of the body's upper half
/// and the whole bubble.
/// </remarks>
public static class BubbleTunnel
{
    /// <summary>
    /// True for a point inside the body, the bubble, or the hull joining the body's upper half to the bubble.
    /// </summary>
    public static bool Holds(Vector2 bodyMin, Vector2 bodyMax, Vector2 bubbleMin, Vector2 bubbleMax, Vector2 point)
    {
        if (In(bodyMin, bodyMax, point) || In(bubbleMin, bubbleMax, point))
        {
            return true;
        }
        float mid = (bodyMin.Y + bodyMax.Y) / 2f;
        // The hull spans the body's top corners, its mid-height corners and the bubble's four
        // corners, so it bridges the gap between the two boxes.
        Vector2[] tunnel = Hull(
        [
            bodyMin, new(bodyMax.X, bodyMin.Y), new(bodyMin.X, mid), new(bodyMax.X, mid),
            bubbleMin, new(bubbleMax.X, bubbleMin.Y), new(bubbleMin.X, bubbleMax.Y), bubbleMax,
        ]);
        for (int i = 0; i < tunnel.Length; i++)
        {
            // The hull winds anticlockwise, so a negative cross product puts the point outside
            // that edge; points on an edge count as inside.
            if (Cross(tunnel[i], tunnel[(i + 1) % tunnel.Length], point) < 0)
            {
                return false;
            }
        }
        return true;
    }

    private static bool In(Vector2 min, Vector2 max, Vector2 p) => p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y;

    private static float Cross(Vector2 o, Vector2 a, Vector2 b) => ((a.X - o.X) * (b.Y - o.Y)) - ((a.Y - o.Y) * (b.X - o.X));

    // The convex hull of the points, anticlockwise (y up).
    private static Vector2[] Hull(Vector2[] points)
    {
        Vector2[] sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToArray();
        List<Vector2> hull = [];
        foreach (bool lower in new[] { true, false })
        {
            int start = hull.Count;
            foreach (Vector2 p in lower ? sorted : sorted.Reverse())
            {
                // Popping on zero as well as negative drops collinear points, so every hull edge
                // is a true turn.
                while (hull.Count >= start + 2 && Cross(hull[^2], hull[^1], p) <= 0)
                {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(p);
            }
            // The last point of each chain is the first of the other, so it is removed to avoid a
            // duplicate.
            hull.RemoveAt(hull.Count - 1);
        }
        return [.. hull];
    }
}
