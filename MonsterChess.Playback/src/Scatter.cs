namespace MonsterChess.Playback;

public static class Scatter
{
    /// <summary>Deterministic pseudo-random in [0,1) from integer coordinates via an integer hash.</summary>
    public static double Unit(int a, int b, int c)
    {
        unchecked
        {
            uint h = (uint)(a * 73856093 ^ b * 19349663 ^ c * 83492791);
            h ^= h >> 13;
            h *= 0x5bd1e995;
            h ^= h >> 15;
            // Keeps the low 24 bits and divides by 2^24, so results stay below 1.
            return (h & 0xFFFFFF) / (double)0x1000000;
        }
    }
}
