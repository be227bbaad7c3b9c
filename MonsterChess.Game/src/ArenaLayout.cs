using Godot;

namespace MonsterChess.Game;

/// <summary>Where the battle board sits on the 1280×720 screen.</summary>
public static class ArenaLayout
{
    /// <summary>Pixels per board unit (a hex's radius) at scale 1.</summary>
    public const float HexPx = 40f;

    /// <summary>The arena's zoom; it is drawn unzoomed.</summary>
    public static float ViewScale => 1f;

    /// <summary>
    /// The screen point of board point (0, 0), the centre of the top-left hex. The hex centres span √3·6.5 by
    /// 10.5 board units, so this centres the board: (640 − 40·√3·3.25, 360 − 40·5.25), kept on the art grid.
    /// </summary>
    public static Vector2 Origin => new(414f, 150f);
}
