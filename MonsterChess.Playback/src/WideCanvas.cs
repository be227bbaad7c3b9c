namespace MonsterChess.Playback;

/// <summary>The part of the orthographic canvas that is drawn, given the window's shape. The 720-unit
/// height never changes; on a window wider than 16:9 the width follows the window, up to the widest
/// canvas, instead of stretching.</summary>
public static class WideCanvas
{
    /// <summary>The design width a match was laid out for.</summary>
    public const int DesignWidth = 1280;

    /// <summary>
    /// The fixed canvas height; widths are scaled against it, so a 1920x1080 window gives
    /// 1920*720/1080 = 1280.
    /// </summary>
    public const int DesignHeight = 720;

    /// <summary>The outermost width the canvas will take, so a wider window shows blank backdrop at the
    /// sides rather than more of the field.</summary>
    public const int MaxWidth = 1728;

    /// <summary>Whether a window's aspect capped the canvas at its widest - when the window is wider than
    /// a 1728x720 frame, and shows backdrop at the sides.</summary>
    public static bool Capped(int windowWidth, int windowHeight) =>
        windowHeight > 0 && (long)windowWidth * DesignHeight > (long)MaxWidth * windowHeight;

    /// <summary>The canvas width for a window: 1280 or wider up to 1728, so the height is always 720 and
    /// the field always whole. A degenerate window keeps the 1280x720 canvas.</summary>
    public static int Width(int windowWidth, int windowHeight)
    {
        // A zero or negative side would divide by zero or flip the sign, so such a window keeps
        // the design canvas.
        if (windowWidth <= 0 || windowHeight <= 0) return DesignWidth;
        // The product is taken in long so a very wide window cannot overflow int before the
        // divide; 3440x1440 gives 1720.
        var width = (long)windowWidth * DesignHeight / windowHeight;
        // Narrower than 16:9 still clamps up to 1280 so the field stays whole; the clamp's result
        // always fits in int.
        return (int)Math.Clamp(width, DesignWidth, MaxWidth);
    }

    /// <summary>How far each side the field starts from the edge of a canvas that wide: the panes cover
    /// only the 1280 the match was laid out for, and the margin is rounded down to an even number.</summary>
    public static int Margin(int canvasWidth) => Math.Max(0, (canvasWidth - DesignWidth) / 2) / 2 * 2;
}
