namespace MonsterChess.Meta.Run;

/// <summary>A node on an act's map: its id (its index in <see cref="RunMap.Nodes"/>), its floor from 1,
/// its lane from 0 on that floor, its kind, and the ids of the nodes it leads to, ascending.</summary>
public sealed record MapNode(int Id, int Floor, int Lane, NodeKind Kind, IReadOnlyList<int> Next);

/// <summary>One act's map: its nodes in id order, floor by floor, the boss last.</summary>
public sealed class RunMap(int act, IReadOnlyList<MapNode> nodes)
{
    public int Act { get; } = act;

    public IReadOnlyList<MapNode> Nodes { get; } = nodes.ToArray();

    public MapNode Node(int id) => Nodes[id];

    /// <summary>The nodes of a floor (from 1), left to right.</summary>
    public IReadOnlyList<MapNode> NodesOnFloor(int floor) => Nodes.Where(n => n.Floor == floor).OrderBy(n => n.Lane).ToArray();

    /// <summary>The boss's floor, read off the last node.</summary>
    public int BossFloor => Nodes[^1].Floor;
}
