using System.Numerics;
using MonsterChess.Sim.Battle;

namespace MonsterChess.Playback;

/// <summary>One weather's particle look: how many, how big, how fast, which way it drifts, and which of the acts' colours to draw them in.</summary>
public sealed record WeatherParticles(int Count, float Length, float Speed, float AngleDegrees, IReadOnlyList<string> Colours, int Bands = 0);

/// <summary>What the ground is doing under a weather, and the colour it leaves behind.</summary>
public sealed record WeatherGround(GroundKind Kind, string Tint, float SettleSeconds, float PlacementAmount);

/// <summary>The look the acts chose for the weather the sim says it is: the grade over the daylight,
/// the particles drawn over the field, the ground under them, and who the weather says plays by day.</summary>
public static class WeatherLook
{
    /// <summary>The placement amount a settling snowfall leaves on the ground.</summary>
    public const float ReducedShare = 0.25f;

    /// <summary>Half a placement.</summary>
    public const float PlacementShare = 0.5f;

    /// <summary>The weathers that keep a match by day: sunlight.</summary>
    public static bool ForcesDay(Weather weather) => weather == Weather.Sun;

    /// <summary>The daylight under a weather: rain cool and dark, sunlight warm and bright, a sandstorm
    /// amber and flat, a snowfall pale and a little dim.</summary>
    public static DaylightSettings Grade(DaylightSettings light, Weather weather) => weather switch
    {
        Weather.Rain => light with
        {
            Slope = light.Slope * new Vector3(0.82f, 0.86f, 0.95f),
            Offset = light.Offset + new Vector3(0, 0.01f, 0.03f),
            Saturation = light.Saturation * 0.7f,
            CloudStrength = 0,
        },
        Weather.Sun => light with
        {
            Slope = light.Slope * new Vector3(1.08f, 1.05f, 0.95f),
            Offset = light.Offset + new Vector3(0.02f, 0.01f, 0),
            Saturation = light.Saturation * 1.1f,
            CloudStrength = light.CloudStrength * 0.5f,
        },
        Weather.Sandstorm => light with
        {
            Slope = light.Slope * new Vector3(1, 0.9f, 0.7f),
            Offset = light.Offset + new Vector3(0.06f, 0.04f, 0),
            Saturation = light.Saturation * 0.75f,
            CloudStrength = 0,
        },
        Weather.Snow => light with
        {
            Slope = light.Slope * new Vector3(0.95f, 0.98f, 1.05f),
            Offset = light.Offset + new Vector3(0.04f, 0.05f, 0.07f),
            Saturation = light.Saturation * 0.8f,
            CloudStrength = light.CloudStrength * 0.5f,
        },
        _ => light,
    };

    /// <summary>The particles an act draws for the weather in play: rain, banded sand, or snowflakes;
    /// sunlight and clear skies draw none.</summary>
    public static WeatherParticles? Particles(Weather weather, int mapAct) => weather switch
    {
        Weather.Rain => new WeatherParticles(320, 12f, 900f, 12f, Rain[mapAct - 1]),
        Weather.Sandstorm => new WeatherParticles(320, 8f, 520f, 82f, Sand[mapAct - 1], Bands: 10),
        Weather.Snow => new WeatherParticles(300, 2f, 60f, 10f, Flakes[mapAct - 1]),
        _ => null,
    };

    /// <summary>The ground under the weather: puddles under rain, dry ground under the sun, a sheen of sand
    /// in a sandstorm, and a snowfall that settles over ten seconds.</summary>
    public static WeatherGround Ground(Weather weather, int mapAct) => weather switch
    {
        Weather.Rain => new WeatherGround(GroundKind.Puddles, Puddle[mapAct - 1], 0f, 1f),
        Weather.Sun => new WeatherGround(GroundKind.Dry, Dry[mapAct - 1], 0f, 1f),
        Weather.Sandstorm => new WeatherGround(GroundKind.Sand, SandGround[mapAct - 1], 0f, 1f),
        Weather.Snow => new WeatherGround(GroundKind.Snow, Flakes[0][0], 10f, ReducedShare),
        _ => new WeatherGround(GroundKind.None, "000000", 0f, 0f),
    };

    // The colours each act draws its weather in, as hex, one entry per act.
    private static readonly string[][] Rain = [["b7e0f9", "99c0da"], ["b7e0f9", "99c0da"], ["99c0da", "7a8ca5"]];
    /// <summary>
    /// Snow's ground tint always comes from this table's first act and first colour, whatever the
    /// map act, so reordering act one changes every act's settled snow.
    /// </summary>
    private static readonly string[][] Flakes = [["e7f8ff", "e4f8fe", "b7e0f9"], ["e7f8ff", "e4f8fe", "b7e0f9"], ["e7f8ff", "b7e0f9", "99c0da"]];
    /// <summary>
    /// Each per-act table is read with the map act minus one, so it needs exactly one entry per
    /// act; an act outside one to three throws out of range.
    /// </summary>
    private static readonly string[] Puddle = ["2685d1", "3178b5", "b7e0f9"];
    /// <summary>The sandstorm's particle colours, one set per act.</summary>
    private static readonly string[][] Sand = [["dab16a", "d08c57"], ["d3ae57", "c6954a", "b67753"], ["d2956f", "b7c7cc"]];
    /// <summary>
    /// Sunlight has no entry here and reads its tint from the dry table instead; sandstorm ground
    /// reads only from this table.
    /// </summary>
    private static readonly string[] SandGround = ["dab16a", "d3ae57", "b7c7cc"];
    /// <summary>
    /// Clear weather reads none of these tables and falls back to a black tint with no placement.
    /// </summary>
    private static readonly string[] Dry = ["dab16a", "d3ae57", "d2956f"];
}
