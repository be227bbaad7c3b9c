// Stands in for the Godot engine: Godot's float maths helpers, rounding half to even as GodotSharp does.
namespace Godot;

/// <summary>Float maths as Godot's Mathf gives it.</summary>
public static class Mathf
{
    public const float Pi = MathF.PI;
    public const float Tau = MathF.Tau;

    public static float Sin(float s) => MathF.Sin(s);
    public static float Cos(float s) => MathF.Cos(s);
    public static float Sqrt(float s) => MathF.Sqrt(s);
    public static float Abs(float s) => MathF.Abs(s);
    public static float Max(float a, float b) => MathF.Max(a, b);
    public static float DegToRad(float deg) => deg * (Pi / 180f);

    /// <summary>Rounds to the nearest whole number, halves to the even one (2.5 → 2).</summary>
    public static float Round(float s) => MathF.Round(s);

    /// <summary>Rounds as <see cref="Round"/> does, to an int.</summary>
    public static int RoundToInt(float s) => (int)MathF.Round(s);

    public static int CeilToInt(float s) => (int)MathF.Ceiling(s);
}
