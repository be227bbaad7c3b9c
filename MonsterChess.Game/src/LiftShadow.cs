using Godot;

namespace MonsterChess.Game;

/// <summary>
/// A piece's ground shadow: an oval built from 2 px art-grid rows,
/// drawn in half-transparent ink.
/// </summary>
public partial class LiftShadow : Node2D
{
    // The palette ink at half alpha.
    static readonly Color Ink = UiPalette.Ink with { A = 0.5f };

    /// <summary>
    /// Both are in 2 px art pixels.
    /// </summary>
    const int HalfWidth = 9;
    const int HalfHeight = 3;

    public override void _Draw()
    {
        // At unit view scale the rows' shared start is snapped to the art
        // grid, so every row lands on whole pixels.
        var shift = Vector2.Zero;
        if (ArenaLayout.ViewScale == 1f)
        {
            var basis = GetGlobalTransformWithCanvas().Origin;
            shift = ArtGrid.Snap(basis) - basis;
        }
        // Rows -3 to 2, each 2 px tall, cover 12 px centred on the node's origin.
        for (var row = -HalfHeight; row < HalfHeight; row++)
        // Each row's half-width is the ellipse sampled at the row's centre
        // (row + 0.5), rounded to whole art pixels.
        {
            var v = (row + 0.5f) / HalfHeight;
            // Extents run 5, 8, 9, 9, 8, 5 art pixels, so the widest rows span 36 px.
            var extent = Mathf.RoundToInt(HalfWidth * Mathf.Sqrt(1f - v * v));
            var start = shift + new Vector2(-extent * 2f, row * 2f);
            DrawRect(new Rect2(start, new Vector2(extent * 2 * 2f, 2f)), Ink);
        }
    }
}
