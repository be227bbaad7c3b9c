using Godot;

namespace MonsterChess.Game;

/// <summary>The art's grain: every sprite and speck sits on a grid of 2-pixel cells.</summary>
public static class ArtGrid
{
    /// <summary>The side of one art pixel on screen.</summary>
    private const float Cell = 2f;

    /// <summary>The nearest grid point.</summary>
    public static Vector2 Snap(Vector2 point) => point.Snapped(new Vector2(Cell, Cell));
}
