// Stands in for the Godot engine: the object base and the scene node with its child tree.
namespace Godot;

/// <summary>The base of every engine object: it hears notifications.</summary>
public class GodotObject
{
    /// <summary>Called with each notification the object is sent.</summary>
    public virtual void _Notification(int what) { }
}

/// <summary>A node of the scene tree: a name, a parent, children and the per-node hooks.</summary>
public class Node : GodotObject
{
    private readonly List<Node> children = new();
    private Node? parent;
    private bool readied;

    public string Name { get; set; } = "";

    /// <summary>The tree this node is in, or null while it is outside any.</summary>
    internal SceneTree? Tree { get; private set; }

    internal bool IsInsideTree() => Tree is not null;

    /// <summary>Called once, the first time the node enters a tree, after all its children are ready.</summary>
    public virtual void _Ready() { }

    /// <summary>Called every frame while the node is in a tree, parents before children.</summary>
    public virtual void _Process(double delta) { }

    /// <summary>Adds a child; if this node is in a tree the child's subtree enters it and is readied now.</summary>
    public void AddChild(Node node)
    {
        if (node.parent is not null) throw new InvalidOperationException($"'{node.Name}' already has a parent.");
        node.parent = this;
        children.Add(node);
        if (Tree is not null) node.Enter(Tree);
    }

    /// <summary>Takes a child out; its subtree leaves the tree but keeps its state.</summary>
    public void RemoveChild(Node node)
    {
        if (node.parent != this) throw new InvalidOperationException($"'{node.Name}' is not a child of '{Name}'.");
        children.Remove(node);
        node.parent = null;
        node.Exit();
    }

    public IReadOnlyList<Node> GetChildren() => children.ToArray();

    internal Node? GetParent() => parent;

    /// <summary>The parent as <typeparamref name="T"/>; another type throws <see cref="InvalidCastException"/>.</summary>
    public T GetParent<T>() where T : class => (T)(object)parent!;

    /// <summary>The direct child called <paramref name="name"/>.</summary>
    public T GetNode<T>(string name) where T : class =>
        (T)(object)(children.FirstOrDefault(c => c.Name == name)
            ?? throw new InvalidOperationException($"Node not found: \"{name}\" under '{Name}'."));

    /// <summary>Enters the tree: every node of the subtree first enters (parents first), then each is readied (children first).</summary>
    internal void Enter(SceneTree tree)
    {
        foreach (var node in Subtree()) node.EnterTree(tree);
        ReadySubtree();
    }

    private void ReadySubtree()
    {
        foreach (var child in children.ToArray()) child.ReadySubtree();
        if (readied || Tree is null) return;
        readied = true;
        _Ready();
    }

    private protected virtual void EnterTree(SceneTree tree) => Tree = tree;

    private void Exit()
    {
        foreach (var node in Subtree()) node.Tree = null;
    }

    /// <summary>This node and all below it, parents before children.</summary>
    internal IEnumerable<Node> Subtree()
    {
        yield return this;
        foreach (var child in children.ToArray())
            foreach (var node in child.Subtree())
                yield return node;
    }
}
