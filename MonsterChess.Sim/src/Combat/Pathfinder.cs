using MonsterChess.Sim.Core;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// Searches through the board's cells, with a caller-supplied answer for which cells are
/// blocked. Cells closer to the goal are tried first, and ties break by cell and neighbour
/// order so the same path is taken every run.
/// </summary>
public static class Pathfinder
{
    private const int Unreached = -1;
    /// <summary>
    /// The board's cell count; every index from BoardGeometry.IndexOf must fall below it for the
    /// stack buffers to hold.
    /// </summary>
    private const int CellCount = BoardGeometry.HexCount;

    /// <summary>
    /// The first step on a shortest route from `from` to `goal` through cells `blocked`
    /// leaves open, or null when no route exists or both are the same cell. The goal itself
    /// may be blocked.
    /// </summary>
    public static Hex? NextStep(Hex from, Hex goal, ReadOnlySpan<bool> blocked)
    {
        // Off-board ends return null before indexing, so the stack buffers are never addressed out
        // of range.
        if (from == goal || !BoardGeometry.IsInside(from) || !BoardGeometry.IsInside(goal))
        {
            return null;
        }

        var start = BoardGeometry.IndexOf(from);
        var target = BoardGeometry.IndexOf(goal);
        Span<int> cost = stackalloc int[CellCount];
        Span<int> cameFrom = stackalloc int[CellCount];
        Span<bool> open = stackalloc bool[CellCount];
        Span<bool> finished = stackalloc bool[CellCount];
        open.Clear();
        finished.Clear();
        for (var i = 0; i < CellCount; i++)
        {
            cost[i] = int.MaxValue;
            cameFrom[i] = Unreached;
        }

        cost[start] = 0;
        open[start] = true;
        while (true)
        {
            // The cheapest open cell is found by a linear scan instead of a heap. The board is
            // small, so this is cheap, and the scan order makes ties deterministic.
            var index = PopLowestCost(open, cost, goal);
            if (index == Unreached)
            {
                return null;
            }

            // The search stops when the goal is popped, not when it is first reached, so the route
            // is shortest.
            if (index == target)
            {
                return FirstStepOf(cameFrom, start, target);
            }

            open[index] = false;
            finished[index] = true;
            var hex = BoardGeometry.FromIndex(index);
            for (var offset = 0; offset < Hex.NeighborOffsets.Count; offset++)
            {
                var next = hex.Neighbor(offset);
                if (!BoardGeometry.IsInside(next))
                {
                    continue;
                }

                var nextIndex = BoardGeometry.IndexOf(next);
                // A blocked goal still counts as reachable, so a path can lead up to an occupied
                // target cell.
                if (finished[nextIndex] || (blocked[nextIndex] && nextIndex != target))
                {
                    continue;
                }

                var nextCost = cost[index] + 1;
                // Only a strict improvement updates a cell, so the first parent found in neighbour
                // order wins ties.
                if (nextCost >= cost[nextIndex])
                {
                    continue;
                }

                cost[nextIndex] = nextCost;
                cameFrom[nextIndex] = index;
                open[nextIndex] = true;
            }
        }
    }

    /// <summary>
    /// The nearest free cell other than `from`, reachable through free cells, that `wanted`
    /// accepts. Cell index order breaks distance ties, for determinism.
    /// </summary>
    public static Hex? NearestFree(Hex from, ReadOnlySpan<bool> blocked, Func<Hex, bool> wanted)
    {
        if (!BoardGeometry.IsInside(from))
        {
            return null;
        }

        Span<int> distance = stackalloc int[CellCount];
        Span<int> queue = stackalloc int[CellCount];
        for (var i = 0; i < CellCount; i++)
        {
            distance[i] = Unreached;
        }

        var start = BoardGeometry.IndexOf(from);
        distance[start] = 0;
        queue[0] = start;
        var head = 0;
        var tail = 1;
        while (head < tail)
        {
            var index = queue[head++];
            var hex = BoardGeometry.FromIndex(index);
            for (var offset = 0; offset < Hex.NeighborOffsets.Count; offset++)
            {
                var next = hex.Neighbor(offset);
                if (!BoardGeometry.IsInside(next))
                {
                    continue;
                }

                var nextIndex = BoardGeometry.IndexOf(next);
                if (blocked[nextIndex] || distance[nextIndex] != Unreached)
                {
                    continue;
                }

                distance[nextIndex] = distance[index] + 1;
                queue[tail++] = nextIndex;
            }
        }

        var best = Unreached;
        for (var i = 0; i < CellCount; i++)
        {
            // Distance 0 (the start) and -1 (unreached) are skipped. A strict less-than keeps the
            // lowest index among equal distances.
            if (distance[i] <= 0 || (best != Unreached && distance[i] >= distance[best]))
            {
                continue;
            }

            // `wanted` is called only for cells that would improve on the best, so it need not be
            // called for every cell.
            if (wanted(BoardGeometry.FromIndex(i)))
            {
                best = i;
            }
        }

        return best == Unreached ? null : BoardGeometry.FromIndex(best);
    }

    private static int PopLowestCost(ReadOnlySpan<bool> open, ReadOnlySpan<int> cost, Hex goal)
    {
        var best = Unreached;
        var bestCost = int.MaxValue;
        for (var i = 0; i < CellCount; i++)
        {
            if (!open[i])
            {
                continue;
            }

            // Step cost plus hex distance to the goal. Every step costs 1, so the distance never
            // overestimates.
            var total = cost[i] + Hex.Distance(BoardGeometry.FromIndex(i), goal);
            if (total < bestCost)
            {
                best = i;
                bestCost = total;
            }
        }

        return best;
    }

    private static Hex FirstStepOf(ReadOnlySpan<int> cameFrom, int start, int target)
    {
        var index = target;
        // Walks back from the target until the parent is the start. This assumes target != start,
        // which NextStep has already ensured.
        while (cameFrom[index] != start)
        {
            index = cameFrom[index];
        }

        return BoardGeometry.FromIndex(index);
    }
}
