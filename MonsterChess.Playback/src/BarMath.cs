namespace MonsterChess.Playback;

/// <summary>
/// HP bar geometry. Every function is pure arithmetic over plain doubles: the client asks for
/// pixel rectangles, the server for text columns, and the rules have to agree between them.
/// </summary>
public static class BarMath
{
    /// <summary>
    /// Fill for a bar of <paramref name="max"/> with <paramref name="hp"/> current and
    /// <paramref name="shield"/> of ward. HP and ward share one scale, so a bar holding both
    /// means the same thing as a bar holding one inside it. Overflow past <c>max</c> clamps
    /// rather than wasting a second scale on it.
    /// </summary>
    public static BarFill Fill(int hp, int shield, int max)
    {
        // A zero or negative max would divide by zero or flip the scale, so such a bar draws
        // empty.
        if (max <= 0) return new BarFill(0, 0, 0);

        double h = Math.Clamp(hp / (double)max, 0, 1);
        double s = Math.Clamp(shield / (double)max, 0, 1);
        // When both fit, the ward sits right after the HP; otherwise it is pinned to the far end
        // and overlaps the HP. Example: h 0.8, s 0.5 gives (0.8, 0.5, 1).
        return h + s <= 1
            ? new BarFill(h, h, h + s)
            : new BarFill(h, 1 - s, 1);
    }

    /// <summary>
    /// Lines at every <paramref name="every"/> across a bar of <paramref name="max"/> — both
    /// the division marks on a bar chart and the notches on its axis.
    /// </summary>
    public static IReadOnlyList<int> Ticks(int max, int every)
    {
        var ticks = new List<int>();
        // Marks at 0 and max are left out, since the bar's own ends stand there. An every of zero
        // or less never reaches max and never ends.
        for (int h = every; h < max; h += every) ticks.Add(h);
        return ticks;
    }

    /// <summary>
    /// Smallest major step, starting at <paramref name="step"/> and growing tenfold, whose marks
    /// land at least <paramref name="minGap"/> pixels apart on a bar <paramref name="width"/>
    /// pixels wide that covers <paramref name="max"/>.
    /// </summary>
    public static int MajorStep(int max, int step, float width, float minGap)
    {
        while (max > 0 && width * step / max < minGap) step *= 10;
        // With max 1000, width 200, minGap 30 and step 10, marks sit 2 px apart, then 20, then
        // 200, so 1000 comes back.
        return step;
    }
}

/// <summary>Where a bar is filled, as fractions of its width.</summary>
/// <remarks>
/// Positions rather than a shield width: the shield follows the HP, or hangs off the far end
/// when the two together overflow, so only the ends say where it lies.
/// </remarks>
public readonly record struct BarFill(double Hp, double ShieldStart, double ShieldEnd);
