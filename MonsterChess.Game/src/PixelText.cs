using Godot;

namespace MonsterChess.Game;

/// <summary>
/// Outlined text drawn from rectangles alone. No font art ships, so each character is its glyph block: a cell half
/// the font size wide and the full size high, outlined in ink by a sixteenth of the size (1 px at 16).
/// </summary>
public static class PixelText
{
    /// <summary>The text's size in pixels, without the outline.</summary>
    public static Vector2 Measure(UiFonts.Kind kind, string text)
    {
        var size = UiFonts.SizeOf(kind);
        return new Vector2(text.Length * size / 2f, size);
    }

    /// <summary>Draws the text with its top-left corner at <paramref name="at"/>.</summary>
    public static void DrawOutlined(CanvasItem canvas, UiFonts.Kind kind, Vector2 at, string text, Color colour)
    {
        var size = UiFonts.SizeOf(kind);
        var advance = size / 2f;
        var line = size / 16f;
        // The outline fades with the text.
        var ink = UiPalette.Ink with { A = UiPalette.Ink.A * colour.A };
        for (var i = 0; i < text.Length; i++)
        {
            if (char.IsWhiteSpace(text[i])) continue;
            // Each glyph keeps one outline width clear on both sides, so neighbours' outlines meet but never cover a glyph.
            var glyph = new Rect2(at.X + i * advance + line, at.Y + line, advance - 2f * line, size - 2f * line);
            canvas.DrawRect(new Rect2(glyph.Position - Vector2.One * line, glyph.Size + Vector2.One * 2f * line), ink);
            canvas.DrawRect(glyph, colour);
        }
    }

    /// <summary>Draws the text centred on <paramref name="centre"/>.</summary>
    public static void DrawOutlinedCentred(CanvasItem canvas, UiFonts.Kind kind, Vector2 centre, string text, Color colour) =>
        DrawOutlined(canvas, kind, centre - Measure(kind, text) / 2f, text, colour);
}
