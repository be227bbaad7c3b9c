namespace MonsterChess.Playback;

using System.Numerics;

/// <summary>Per act color grading: a per channel slope and offset, saturation, lamp strength and bands, and the strength of the cloud shadows.</summary>
public readonly record struct DaylightSettings(
    Vector3 Slope,
    Vector3 Offset,
    float Saturation,
    float LampStrength,
    float LampBands,
    float CloudStrength = 1f)
{
    /// <summary>Identity: daylight is the unmodified scene.</summary>
    public static DaylightSettings Day { get; } = new(Vector3.One, Vector3.Zero, 1f, 0f, 1f, 1f);

    /// <summary>Dusk: a warm grade with half strength clouds.</summary>
    public static DaylightSettings Dusk { get; } = new(new Vector3(1.15f, 0.78f, 0.58f), new Vector3(0.08f, 0.01f, 0.05f), 1f, 0f, 1f, 0.5f);

    /// <summary>Night: a cool, desaturated grade with banded lamps and no clouds.</summary>
    public static DaylightSettings Night { get; } = new(new Vector3(0.36f, 0.42f, 0.78f), new Vector3(0.03f, 0.04f, 0.12f), 0.65f, 0.35f, 3f, 0f);
}
