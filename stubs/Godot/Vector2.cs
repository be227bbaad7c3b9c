// Stands in for the Godot engine: Godot's 2D vectors, with the same float math.
namespace Godot;

/// <summary>A 2D vector of floats.</summary>
public struct Vector2 : IEquatable<Vector2>
{
    public float X;
    public float Y;

    public Vector2(float x, float y) { X = x; Y = y; }

    public static Vector2 Zero => new(0f, 0f);
    public static Vector2 One => new(1f, 1f);

    public readonly float Length() => MathF.Sqrt(X * X + Y * Y);

    /// <summary>The unit vector in the same direction; the zero vector stays zero.</summary>
    public readonly Vector2 Normalized()
    {
        var length = Length();
        return length == 0f ? Zero : new(X / length, Y / length);
    }

    public readonly float DistanceTo(Vector2 to) => (to - this).Length();

    /// <summary>Each component rounded to the nearest multiple of the step's, halves upward.</summary>
    public readonly Vector2 Snapped(Vector2 step) => new(Snap(X, step.X), Snap(Y, step.Y));

    private static float Snap(float s, float step) => step != 0f ? MathF.Floor(s / step + 0.5f) * step : s;

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator -(Vector2 v) => new(-v.X, -v.Y);
    public static Vector2 operator *(Vector2 v, float scale) => new(v.X * scale, v.Y * scale);
    public static Vector2 operator /(Vector2 v, float divisor) => new(v.X / divisor, v.Y / divisor);
    public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
    public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

    public readonly bool Equals(Vector2 other) => X == other.X && Y == other.Y;
    public override readonly bool Equals(object? obj) => obj is Vector2 other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y);
    public override readonly string ToString() => $"({X}, {Y})";
}

/// <summary>A 2D vector of ints.</summary>
public struct Vector2I
{
    public int X;
    public int Y;

    public Vector2I(int x, int y) { X = x; Y = y; }

    public static Vector2I operator +(Vector2I a, Vector2I b) => new(a.X + b.X, a.Y + b.Y);
}
