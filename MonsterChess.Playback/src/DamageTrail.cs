namespace MonsterChess.Playback;

/// <summary>
/// The amber chip a bar holds back where its fill just was: it rises with the fill and lets go
/// after a pause, so no damage ever reads as free.
/// </summary>
public sealed class DamageTrail
{
    /// <summary>Pause before the trail starts to let go, so the cut lands before the chip.</summary>
    public const double HoldSeconds = 0.35;

    /// <summary>Fraction of the bar it gives up per second once the pause is over.</summary>
    public const double DrainPerSecond = 0.6;

    public double Fraction { get; private set; }
    double last;
    double hold;

    /// <summary>
    /// Step the trail `seconds` closer to where the fill now is, measured in fraction of the bar.
    /// </summary>
    /// <param name="hp">Where the fill is now.</param>
    /// <param name="seconds">Time since the last call.</param>
    /// <remarks>
    /// A rise snaps the trail to the fill: the trail is what was lost, and a heal is not a loss,
    /// so it must not hang around to be mistaken for one. A cut leaves the trail where it was and
    /// restarts the pause before it lets go, so the fill and the chip do not move together.
    /// </remarks>
    public void Advance(double hp, double seconds)
    {
        // The second test snaps even below the trail when the fill rose since the last call, so a
        // heal mid-drain clears the chip.
        if (hp >= Fraction || hp > last)
        {
            Fraction = hp;
            last     = hp;
            hold     = 0;
        }
        else if (hp < last)
        {
            last = hp;
            // A fresh cut restarts the pause but leaves Fraction at the old level.
            hold = HoldSeconds;
        }
        else if ((hold -= seconds) <= 0)
        {
            // The drain stops at the fill, never below it. Leftover pause time from this call is
            // not deducted from the drain.
            Fraction = Math.Max(hp, Fraction - DrainPerSecond * seconds);
        }
    }
}
