using Godot;

namespace MonsterChess.Game;

/// <summary>
/// Each species' sheet: square frames, the walk cycle in columns 0–1 of row 2. No art ships with the project, so
/// each sheet loads as a blank placeholder.
/// </summary>
public static class SpriteSheets
{
    /// <summary>The side of every sheet's square frame.</summary>
    private const int Frame = 48;

    private static string PathOf(int dexId) => $"res://art/monsters/{dexId:D3}.png";

    /// <summary>Whether the species has a sheet.</summary>
    public static bool Has(int dexId) => ResourceLoader.Exists(PathOf(dexId));

    public static int FrameSize(int dexId) => Frame;

    /// <summary>
    /// The box the figure fills within a frame facing the viewer (or, with <paramref name="pokemer"/>, the other
    /// style's facing frame), measured from the art; null when no box is known, so callers use their default.
    /// The placeholder sheets are blank, so none is.
    /// </summary>
    public static Rect2I? FacingBounds(int dexId, bool pokemer) => null;

    public static Texture2D For(int dexId) => GD.Load<Texture2D>(PathOf(dexId));
}
