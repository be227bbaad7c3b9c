// Stands in for the Godot engine: Godot's axis-aligned rectangles.
namespace Godot;

/// <summary>A rectangle of floats: a corner and a size.</summary>
public struct Rect2
{
    public Vector2 Position { get; set; }
    public Vector2 Size { get; set; }

    public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }
    public Rect2(float x, float y, float width, float height) : this(new(x, y), new(width, height)) { }

    public readonly Vector2 End => Position + Size;

    /// <summary>Whether the point lies inside: the start edges count, the end edges do not.</summary>
    public readonly bool HasPoint(Vector2 point) =>
        point.X >= Position.X && point.Y >= Position.Y && point.X < End.X && point.Y < End.Y;
}

/// <summary>A rectangle of ints: a corner and a size.</summary>
public struct Rect2I
{
    public Vector2I Position { get; set; }
    public Vector2I Size { get; set; }

    public Rect2I(Vector2I position, Vector2I size) { Position = position; Size = size; }
    public Rect2I(int x, int y, int width, int height) : this(new(x, y), new(width, height)) { }

    public readonly Vector2I End => Position + Size;
}
