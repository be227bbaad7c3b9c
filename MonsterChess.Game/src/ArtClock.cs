namespace MonsterChess.Game;

/// <summary>The art's own time: what idle loops, pulses and drifting marks run on.</summary>
public static class ArtClock
{
    /// <summary>Art seconds since the game started.</summary>
    public static double Seconds { get; private set; }

    /// <summary>A frame's delta in art seconds. It does not move <see cref="Seconds"/>, so any node may ask.</summary>
    public static double Step(double delta) => delta;

    /// <summary>Moves <see cref="Seconds"/> on by one frame; called once a frame, before anything reads it.</summary>
    public static void Advance(double delta) => Seconds += Step(delta);
}
