using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Run;

/// <summary>Lays out an act's map from its <see cref="MapShape"/>.</summary>
/// <remarks>
/// Floor f holds <c>FloorWidths[f-1]</c> nodes on lanes 0 and up, and the boss stands alone on the floor
/// after the last. Ids run floor by floor, lane by lane, from 0, so the boss has the last id and every
/// link leads to a higher id. Links only join neighbouring floors, never cross, and leave no node
/// without a way in or out.
/// <para>The rng is drawn in a fixed order: the kinds of every ordinary floor, lane by lane, then the
/// links, floor by floor. Changing the order changes the map a seed stands for.</para>
/// </remarks>
public static class MapGenerator
{
    public static RunMap Generate(int act, MapShape shape, DeterministicRandom rng)
    {
        shape.Check();
        // The boss floor is one node wide.
        int[] widths = [.. shape.FloorWidths, 1];
        var firstId = new int[widths.Length];
        for (var f = 1; f < widths.Length; f++) firstId[f] = firstId[f - 1] + widths[f - 1];
        var kinds = new NodeKind[firstId[^1] + 1];
        for (var f = 0; f < shape.OrdinaryFloors; f++)
            for (var lane = 0; lane < widths[f]; lane++)
                kinds[firstId[f] + lane] = Kind(f + 1, act, shape, rng);
        kinds[^1] = NodeKind.Boss;

        var next = kinds.Select(_ => new List<int>()).ToArray();
        for (var f = 0; f + 1 < widths.Length; f++)
            Link(widths[f], widths[f + 1], firstId[f], firstId[f + 1], next, rng);

        var nodes = new List<MapNode>(kinds.Length);
        for (var f = 0; f < widths.Length; f++)
            for (var lane = 0; lane < widths[f]; lane++)
            {
                var id = firstId[f] + lane;
                nodes.Add(new MapNode(id, f + 1, lane, kinds[id], next[id].Order().ToArray()));
            }
        return new RunMap(act, nodes);
    }

    /// <summary>
    /// Floor 1, the opening fight, and the floors before the elites are wild; later floors draw wild,
    /// elite or mimic by the shape's weights and the act's mimic weight.
    /// </summary>
    private static NodeKind Kind(int floor, int act, MapShape shape, DeterministicRandom rng)
    {
        if (floor == 1 || floor < shape.FirstEliteFloor) return NodeKind.Wild;
        var roll = rng.NextInt(shape.WildWeight + shape.EliteWeight + RunRules.MimicWeight(act));
        return roll < shape.WildWeight ? NodeKind.Wild
            : roll < shape.WildWeight + shape.EliteWeight ? NodeKind.Elite
            : NodeKind.Mimic;
    }

    /// <summary>
    /// Links a floor of <paramref name="upper"/> nodes to the next of <paramref name="lower"/>. Each node
    /// of the wider floor gets one link; each of the narrower gets wider / narrower, and (wider %
    /// narrower) drawn ones of them one more. Handing them out left to right on both floors keeps the
    /// links from crossing.
    /// </summary>
    private static void Link(int upper, int lower, int upperId, int lowerId, List<int>[] next, DeterministicRandom rng)
    {
        int narrow = Math.Min(upper, lower), wide = Math.Max(upper, lower);
        var more = Draw(narrow, wide % narrow, rng);
        var onWide = 0;
        for (var lane = 0; lane < narrow; lane++)
            for (var i = wide / narrow + (more[lane] ? 1 : 0); i > 0; i--, onWide++)
            {
                if (upper <= lower) next[upperId + lane].Add(lowerId + onWide);
                else next[upperId + onWide].Add(lowerId + lane);
            }
    }

    /// <summary><paramref name="count"/> distinct lanes of <paramref name="lanes"/>, marked.</summary>
    private static bool[] Draw(int lanes, int count, DeterministicRandom rng)
    {
        var left = Enumerable.Range(0, lanes).ToList();
        var chosen = new bool[lanes];
        for (var i = 0; i < count; i++)
        {
            var pick = rng.NextInt(left.Count);
            chosen[left[pick]] = true;
            left.RemoveAt(pick);
        }
        return chosen;
    }
}
