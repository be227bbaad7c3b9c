namespace MonsterChess.Sim.Core;

/// <summary>
/// The ray through two hexes.
/// </summary>
public static class HexLine
{
    private const long Scale = 1000;

    /// <summary>Sample points nudged by these amounts, so they never land on a hex seam.</summary>
    private const long NudgeQ = 1, NudgeR = 2, NudgeS = -3;

    /// <summary>
    /// The hexes stepped along a straight line.
    /// </summary>
    /// <param name="from">The start.</param>
    /// <param name="toward">Another hex on the line. It sets the direction, and that is all.</param>
    /// <param name="length">How far to go.</param>
    /// <returns>
    /// The hexes walked in order, and stops at the first that&apos;s off the board.
    /// </returns>
    /// <exception cref="ArgumentException">
    /// toward is the start itself.
    /// </exception>
    /// <remarks>
    /// Length is not the distance between the two: the line can run past toward.
    /// </remarks>
    public static IReadOnlyList<Hex> Toward(Hex from, Hex toward, int length)
    {
        int d = Hex.Distance(from, toward);
        if (d == 0)
            throw new ArgumentException("A line needs two different hexes.", nameof(toward));

        // Every coordinate is scaled by d and Scale so the interpolation fraction k/d stays in
        // exact integer arithmetic.
        long den = d * Scale;
        var steps = new List<Hex>(length);
        for (int k = 1; k <= length; k++)
        {
            // Scaled sample point from + (toward - from) * k / d; the nudges add to zero, so the
            // point stays on the plane Q + R + S == 0.
            long sampleQ = (long)from.Q * d * Scale + (long)(toward.Q - from.Q) * k * Scale + NudgeQ;
            long sampleR = (long)from.R * d * Scale + (long)(toward.R - from.R) * k * Scale + NudgeR;
            long sampleS = (long)from.S * d * Scale + (long)(toward.S - from.S) * k * Scale + NudgeS;
            // Rounding each coordinate on its own can break Q + R + S == 0; the one with the
            // largest error is rebuilt from the other two.
            int q = RoundDiv(sampleQ, den), r = RoundDiv(sampleR, den), s = RoundDiv(sampleS, den);
            long errQ = Math.Abs(q * den - sampleQ);
            long errR = Math.Abs(r * den - sampleR);
            long errS = Math.Abs(s * den - sampleS);
            if (errQ > errR && errQ > errS)
                q = -r - s;
            else if (errR > errS)
                r = -q - s;

            var step = new Hex(q, r);
            // Stops at the first off-board hex, so a line never re-enters the board, and the list
            // can be shorter than length.
            if (!BoardGeometry.IsInside(step))
                break;
            steps.Add(step);
        }
        return steps;
    }

    /// <summary>
    /// Rounds half up for either sign: n = -1500, den = 1000 gives floor(-2000 / 2000) = -1.
    /// </summary>
    private static int RoundDiv(long n, long den) =>
        (int)FloorDiv(2 * n + den, 2 * den);

    /// <summary>
    /// C# division truncates toward zero, so negatives take the ceiling of the magnitude: -3 / 2
    /// gives -2, not -1.
    /// </summary>
    private static long FloorDiv(long a, long b) =>
        a >= 0 ? a / b : -((-a + b - 1) / b);
}
