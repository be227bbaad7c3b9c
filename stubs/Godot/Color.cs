// Stands in for the Godot engine: Godot's RGBA colour of floats, and the named colours the game reads.
using System.Globalization;

namespace Godot;

/// <summary>An RGBA colour, each channel a float (1 = full).</summary>
public struct Color : IEquatable<Color>
{
    public float R;
    public float G;
    public float B;
    public float A;

    public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }

    /// <summary>From an HTML hex code, <c>"rrggbb"</c> or <c>"rrggbbaa"</c>, with or without a leading <c>#</c>.</summary>
    public Color(string code)
    {
        var hex = code.StartsWith('#') ? code[1..] : code;
        if (hex.Length is not (6 or 8)) throw new ArgumentOutOfRangeException(nameof(code), code, "Invalid colour code.");
        float Channel(int at) => int.Parse(hex.AsSpan(at, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;
        R = Channel(0); G = Channel(2); B = Channel(4);
        A = hex.Length == 8 ? Channel(6) : 1f;
    }

    /// <summary>The colour <paramref name="weight"/> of the way to <paramref name="to"/>, every channel alike.</summary>
    public readonly Color Lerp(Color to, float weight) => new(
        R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);

    /// <summary>Scales all four channels, alpha too.</summary>
    public static Color operator *(Color c, float scale) => new(c.R * scale, c.G * scale, c.B * scale, c.A * scale);

    /// <summary>Multiplies channel by channel.</summary>
    public static Color operator *(Color a, Color b) => new(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);

    public static bool operator ==(Color a, Color b) => a.Equals(b);
    public static bool operator !=(Color a, Color b) => !a.Equals(b);

    public readonly bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
    public override readonly bool Equals(object? obj) => obj is Color other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
    public override readonly string ToString() => $"({R}, {G}, {B}, {A})";
}

/// <summary>Named colours.</summary>
public static class Colors
{
    public static Color White => new(1f, 1f, 1f, 1f);
}
