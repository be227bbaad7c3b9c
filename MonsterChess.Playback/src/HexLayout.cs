using MonsterChess.Sim.Core;

namespace MonsterChess.Playback;

/// <summary>
/// Where a hex sits on the board plane: the centre of a pointy-top hex of unit radius, Y down,
/// row 0 at the top. A horizontal step spans √3, every other step 1.5 down or up.
/// </summary>
public static class HexLayout
{
    /// <summary>The centre of a hex, in board units.</summary>
    public static BoardPoint ToPoint(Hex hex) => new(Math.Sqrt(3) * (hex.Q + hex.R / 2.0), 1.5 * hex.R);
}
