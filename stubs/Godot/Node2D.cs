// Stands in for the Godot engine: the 2D game-world node, placed by its position.
namespace Godot;

/// <summary>A canvas item placed at a position in its parent's space.</summary>
public class Node2D : CanvasItem
{
    private Vector2 position;

    public Vector2 Position
    {
        get => position;
        set { position = value; TransformChanged(); }
    }

    public override Transform2D GetTransform() => Transform2D.Identity with { Origin = position };
}
