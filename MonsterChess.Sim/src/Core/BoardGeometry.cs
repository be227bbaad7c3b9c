using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Core;

/// <summary>
/// The pointy-top hex field: seven columns by eight rows, odd rows staggered. Rows 0-3 are
/// Team A's side, rows 4-7 Team B's.
/// </summary>
public static class BoardGeometry
{
    public const int Columns = 7;
    public const int Rows = 8;
    public const int RowsPerSide = 4;
    /// <summary>
    /// 7 × 8 = 56 hexes, which is why IndexOf yields 0-55.
    /// </summary>
    public const int HexCount = Columns * Rows;

    /// <summary>
    /// Built in row-major order, so the array position of each hex equals IndexOf of that hex and
    /// FromIndex is its exact inverse.
    /// </summary>
    private static readonly Hex[] AllHexesBacking = BuildAllHexes();

    public static IReadOnlyList<Hex> AllHexes => AllHexesBacking;

    /// <summary>The hex at an odd-r offset coordinate (row 0 at the top; row-parity picks the stagger).</summary>
    public static Hex FromOffset(int column, int row) => new(column - (row - (row & 1)) / 2, row);

    /// <summary>The odd-r offset coordinate of a hex. Only meaningful for hexes inside the board.</summary>
    public static (int Column, int Row) ToOffset(Hex hex) => (hex.Q + (hex.R - (hex.R & 1)) / 2, hex.R);

    public static bool IsInside(Hex hex)
    {
        var (column, row) = ToOffset(hex);
        // Bounds are checked on the offset coordinate, since in axial terms the rectangular board
        // is a slanted shape.
        return row is >= 0 and < Rows && column is >= 0 and < Columns;
    }

    /// <summary>A stable 0-55 look-up for a hex, suitable for array-backed boards.</summary>
    public static int IndexOf(Hex hex)
    {
        var (column, row) = ToOffset(hex);
        // Row-major: column 2 on row 3 is 3 × 7 + 2 = 23. Only valid for hexes where IsInside
        // holds.
        return row * Columns + column;
    }

    /// <summary>
    /// Throws for indices outside 0-55, as array access does.
    /// </summary>
    public static Hex FromIndex(int index) => AllHexesBacking[index];

    /// <summary>
    /// Rows 0-3 give Team.A and every other row gives Team.B, including rows outside the board.
    /// </summary>
    public static Team TeamOfRow(int row) => row < RowsPerSide ? Team.A : Team.B;

    private static Hex[] BuildAllHexes()
    {
        var hexes = new Hex[HexCount];
        for (var row = 0; row < Rows; row++)
            for (var column = 0; column < Columns; column++)
                hexes[row * Columns + column] = FromOffset(column, row);
        return hexes;
    }
}
