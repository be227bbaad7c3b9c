// Stands in for the Godot engine: Godot's 2D affine transform (two basis columns and an origin).
namespace Godot;

/// <summary>A 2D affine transform: <c>X</c> and <c>Y</c> are the basis columns, <c>Origin</c> the translation.</summary>
public struct Transform2D
{
    public Vector2 X;
    public Vector2 Y;
    public Vector2 Origin;

    public Transform2D(Vector2 x, Vector2 y, Vector2 origin) { X = x; Y = y; Origin = origin; }

    /// <summary>Rotation, then skew and scale, then the translation, composed as Godot composes them.</summary>
    public Transform2D(float rotation, Vector2 scale, float skew, Vector2 position)
    {
        X = new Vector2(MathF.Cos(rotation), MathF.Sin(rotation)) * scale.X;
        Y = new Vector2(-MathF.Sin(rotation + skew), MathF.Cos(rotation + skew)) * scale.Y;
        Origin = position;
    }

    public static Transform2D Identity => new(new Vector2(1f, 0f), new Vector2(0f, 1f), Vector2.Zero);

    /// <summary>The inverse of this transform, for any invertible basis.</summary>
    public readonly Transform2D AffineInverse()
    {
        var det = X.X * Y.Y - X.Y * Y.X;
        var basis = new Transform2D(new Vector2(Y.Y, -X.Y) / det, new Vector2(-Y.X, X.X) / det, Vector2.Zero);
        basis.Origin = -(basis * Origin);
        return basis;
    }

    public static Vector2 operator *(Transform2D t, Vector2 v) => t.X * v.X + t.Y * v.Y + t.Origin;

    public static Transform2D operator *(Transform2D left, Transform2D right) =>
        new(left.X * right.X.X + left.Y * right.X.Y, left.X * right.Y.X + left.Y * right.Y.Y, left * right.Origin);
}
