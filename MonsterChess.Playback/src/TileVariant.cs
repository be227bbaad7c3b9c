namespace MonsterChess.Playback;

/// <summary>Which authored variant a tile square shows. A pure function of the square's own
/// coordinates, so the square looks the same on every board and in every renderer.</summary>
public static class TileVariant
{
    /// <summary>The variant a square of a <paramref name="count"/>-variant surface shows. The hash
    /// is spelled out rather than relying on an order a renderer could come to differ from.</summary>
    public static int Index(int column, int row, int count)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(count, 1);

        // Overflow is intended; the unchecked cast also makes negative coordinates hash without
        // throwing.
        var hash = unchecked((uint)(column * 73856093 ^ row * 19349663));
        hash = (hash ^ (hash >> 13)) * 1540483477;
        hash ^= hash >> 15;
        // Unsigned modulo keeps the result in 0 to count − 1 for any hash.
        return (int)(hash % unchecked((uint)count));
    }
}
