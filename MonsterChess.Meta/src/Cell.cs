using MonsterChess.Sim.Core;

namespace MonsterChess.Meta;

/// <summary>A position on the board, by column and row.</summary>
public readonly record struct Cell(int Column, int Row)
{
    /// <summary>The player's half of the arena: columns 0..6, rows 0..3 -- where their monsters may stand.</summary>
    public bool IsOnPlayerHalf => Column is >= 0 and < BoardGeometry.Columns && Row is >= 0 and < BoardGeometry.RowsPerSide;
}
