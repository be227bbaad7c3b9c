using System.Numerics;

namespace MonsterChess.Playback;

/// <summary>One fly-by of a wild monster, rolled on entry to the battle screen. The roll carries
/// the species from the set and the flight it flies: it arrives already flying, crosses the
/// window, and exits the far edge.</summary>
public sealed record SkyVisit(int Species, double Start, Vector2 From, Vector2 To, double Duration)
{
    /// <summary>The national dex numbers of the species that can fly by.</summary>
    public static readonly int[] Dex = [144, 145, 146, 150, 151, 249, 250];

    /// <summary>One battle in twenty.</summary>
    public const double Chance = 0.05;

    /// <summary>The drawn size of the flying sprite.</summary>
    public const float Size = 192;

    // Seconds after entry before the pass starts.
    private const double MinDelay = 8;
    private const double MaxDelay = 40;

    // Four to five seconds per pass.
    private const double MinSeconds = 4;
    private const double MaxSeconds = 5;

    private const float Margin = 40;

    // How far the exit height may drift from the entry height.
    private const float MaxDrift = 160;

    // Own salt, so these rolls do not repeat other rolls drawn from the same seed.
    private const int Salt = 13;

    /// <summary>The roll the entrance makes: null when no visit happens. The window's shape is
    /// passed in by the caller.</summary>
    public static SkyVisit? Roll(int seed, float left, float width, float height)
        => Unit(seed, 0) >= Chance
            ? null
            : At(Math.Min((int)(Unit(seed, 1) * Dex.Length), Dex.Length - 1), seed,
                MinDelay + (MaxDelay - MinDelay) * Unit(seed, 2), left, width, height);

    /// <summary>A visit of <paramref name="species"/> starting at <paramref name="start"/> seconds,
    /// its direction, heights and duration rolled from <paramref name="seed"/>.</summary>
    public static SkyVisit At(
        int species, int seed, double start, float left, float width, float height)
    {
        var rightward = Unit(seed, 3) < 0.5;
        const float Low = Margin;
        // High is the top edge of the lowest lane that keeps the sprite inside the margin; a
        // window shorter than 2 × 40 + 192 = 272 leaves only the Low lane.
        var High = Math.Max(Low, height - Margin - Size);
        var lane = Low + (High - Low) * (float)Unit(seed, 4);
        var wobble = Math.Clamp(lane + MaxDrift * (2 * (float)Unit(seed, 5) - 1), Low, High);

        // Entry sits one sprite width left of the window and exit at its right edge, so the pass
        // starts and ends off screen.
        var enter = new Vector2(left - Size, rightward ? lane : wobble);
        var exit = new Vector2(left + width, rightward ? wobble : lane);
        var duration = MinSeconds + (MaxSeconds - MinSeconds) * Unit(seed, 6);

        // A leftward pass swaps the ends, so the lane height is always on the entry side and the
        // drifted height on the exit side.
        return rightward ? new(species, start, enter, exit, duration) : new(species, start, exit, enter, duration);
    }

    public bool HeadsRight => To.X > From.X;

    /// <summary>Where the pass is at session-local <paramref name="seconds"/>, or null while it is
    /// not flying: before its start and after its end.</summary>
    public Vector2? Where(double seconds)
    {
        var fraction = (seconds - Start) / Duration;
        // Both ends count as flying, so at exactly Start + Duration the sprite is still returned,
        // at To.
        return fraction is < 0 or > 1 ? null : Vector2.Lerp(From, To, (float)fraction);
    }

    private static double Unit(int seed, int i) => Scatter.Unit(seed, i, Salt);
}
