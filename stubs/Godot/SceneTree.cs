// Stands in for the Godot engine: the main loop. It readies the root's subtree, then each frame processes every
// node (parents first) and runs the queued redraws of the visible canvas items.
namespace Godot;

/// <summary>The tree of nodes the engine runs.</summary>
public sealed class SceneTree
{
    private Node Root { get; }

    /// <summary>Puts <paramref name="root"/> in the tree: its subtree enters and is readied, children first.</summary>
    public SceneTree(Node root)
    {
        Root = root;
        root.Enter(this);
    }

    /// <summary>One frame: <c>_Process</c> on each node in tree order, then the draw pass.</summary>
    public void Step(double delta)
    {
        foreach (var node in Root.Subtree().ToArray())
            if (node.Tree == this) node._Process(delta);
        foreach (var item in Root.Subtree().OfType<CanvasItem>().ToArray())
            item.Redraw();
    }
}
