namespace MonsterChess.Playback;

using System;
using System.Numerics;

/// <summary>
/// The drifting cloud shadows over the floor: slow, low frequency value noise in ground pixel
/// terms, thresholded into a hard mask whose edges are checkerboard dithered on a two pixel grid.
/// </summary>
public static class CloudShade
{
    /// <summary>One noise value spans this many ground pixels vertically.</summary>
    public const float Cell = 220f;

    /// <summary>Horizontal stretch of a noise cell relative to <see cref="Cell"/>.</summary>
    public const float Stretch = 1.6f;

    /// <summary>Drift of the field along x, in ground pixels per second.</summary>
    public const float Drift = 24f;

    /// <summary>Field values at or above this level are fully shaded.</summary>
    public const float CoreLevel = 0.62f;

    /// <summary>Field values from this level up to the core level are shaded through the checkerboard dither.</summary>
    public const float EdgeLevel = 0.56f;

    /// <summary>How much a fully shaded pixel is darkened at full strength.</summary>
    public const float Dark = 0.22f;

    private const float ArtPixel = 2f;

    /// <summary>The per act offset into the noise field.</summary>
    public static Vector2 Offset(int act) => new((float)Scatter.Unit(act, 0, 11) * 1000f, (float)Scatter.Unit(act, 1, 11) * 1000f);

    private static float Hash(Vector2 p)
    {
        // Keeping only the fractional part puts the hash in [0, 1), so the blended noise stays in
        // that range too.
        double h = Math.Sin(p.X * 12.9898 + p.Y * 78.233) * 43758.5453;
        return (float)(h - Math.Floor(h));
    }

    private static float Noise(Vector2 p)
    {
        var i = new Vector2(MathF.Floor(p.X), MathF.Floor(p.Y));
        var f = p - i;
        // Smoothstep weights (3f² − 2f³) have zero slope at lattice points, so cell borders show
        // no creases.
        f = f * f * (new Vector2(3) - 2 * f);
        float a = Hash(i), b = Hash(i + new Vector2(1, 0)), c = Hash(i + new Vector2(0, 1)), d = Hash(i + Vector2.One);
        return float.Lerp(float.Lerp(a, b, f.X), float.Lerp(c, d, f.X), f.Y);
    }

    /// <summary>The mask field: two octaves of value noise (weights 0.7 and 0.3) over cells stretched along x, drifting along x with the clock and shifted by the per act offset.</summary>
    public static float Field(Vector2 groundPx, float seconds, Vector2 offset)
    {
        // Subtracting the drift makes shapes move toward +x as seconds grow. Dividing by (352,
        // 220) turns ground pixels into noise cells.
        var p = (groundPx - new Vector2(Drift * seconds, 0) + offset) / new Vector2(Cell * Stretch, Cell);
        // The second octave is offset by 5.3 so its lattice does not line up with the first. The
        // weights sum to 1, so the field stays in [0, 1).
        return Noise(p) * 0.7f + Noise(p * 2.7f + new Vector2(5.3f)) * 0.3f;
    }

    /// <summary>Cloud shade for a ground pixel, 0 or 1: the field is sampled at the center of the pixel's two pixel block; cores are fully shaded, edges shaded in a checkerboard, everything else clear.</summary>
    public static float Shade(Vector2 groundPx, float seconds, Vector2 offset)
    {
        // Floor rather than truncation keeps negative coordinates in the right block, e.g. x = -1
        // lands in block -1, not 0.
        var cell = new Vector2(MathF.Floor(groundPx.X / ArtPixel), MathF.Floor(groundPx.Y / ArtPixel));
        // Sampling the block center gives all four pixels one value, e.g. block 3 samples pixel 7.
        float v = Field((cell + new Vector2(0.5f)) * ArtPixel, seconds, offset);
        if (v >= CoreLevel)
        {
            return 1;
        }
        else if (v >= EdgeLevel)
        {
            // The second modulo maps C#'s negative remainders back into 0 or 1.
            int band = ((int)(cell.X + cell.Y) % 2 + 2) % 2;
            return band == 0 ? 1 : 0;
        }
        return 0;
    }

    /// <summary>The color factor of the cloud mask: 1 - Dark x strength x Shade.</summary>
    public static float Factor(Vector2 groundPx, float seconds, Vector2 offset, float strength)
    {
        return 1 - Dark * strength * Shade(groundPx, seconds, offset);
    }
}
