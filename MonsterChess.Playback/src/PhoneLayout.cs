/*
 * Computes sidebar geometry from a margin that widens the column and moves its left edge out by
 * the same amount, plus the vertical offset for the zoomed view.
 */
namespace MonsterChess.Playback;

/// <summary>The arena sidebar's column layout.</summary>
public static class PhoneColumns
{
    public const float Top = 16, Bottom = 628, FooterY = 636, FooterHeight = 80, Gap = 8,
        RightX = 984;
    public const float MaxCardHeight = 176, MinCardHeight = 128;
    public const float ShopChrome = 178; // the recruitment panel's title, verb strip and gap

    public static float LeftX(int margin) => 16 - margin;
    public static float Width(int margin) => 280 + margin;

    /// <summary>
    /// Halving, flooring and doubling keeps sizes even: with margin 20 the width is 300, giving
    /// floor(240/10)*2 = 48.
    /// </summary>
    public static float SlotSize(int margin) =>
        float.Clamp(float.Floor((Width(margin) - 60) / 10) * 2, 44, 76);
    public static float FootHalfWidth(int margin, bool second)
    {
        // The second half takes the remainder, so odd widths still add up: width 281 gives 136 and
        // 137.
        float half = float.Floor((Width(margin) - Gap) / 4) * 2;
        return second ? Width(margin) - Gap - half : half;
    }
    public static float ShopCardHeight(float hintHeight) =>
        float.Clamp(float.Floor((Bottom - 2 * Gap - ShopChrome - hintHeight) / 4) * 2, MinCardHeight, MaxCardHeight);
    public static float CardWidth(int margin) => float.Floor((Width(margin) - 36) / 4) * 2;
    public static float DetailWidth(int margin) => float.Floor((Width(margin) - 44) / 2) * 2;
}

/// <summary>The 1.2 zoom: the stack is centred vertically on the canvas, never past the content's
/// top.</summary>
public static class PhoneZoom
{
    public const float Scale = 1.2f, CentreX = 640,
        CanvasHeight = 720;
    /// <summary>
    /// Y centres the scaled stack but is held at or above -contentTop*Scale: a stack from 100 to
    /// 500 with contentTop 50 gives max(0, -60) = 0.
    /// </summary>
    public static (float X, float Y) Offset(float stackTop, float stackBottom, float contentTop) => (
        -128.00003f,
        float.Max(CanvasHeight / 2 - (stackTop + stackBottom) / 2 * Scale,
            -contentTop * Scale));
}
