namespace MonsterChess.Playback;

using System;

/// <summary>
/// How a slain monster's gold divides among its coin droplets, dealt even.
/// </summary>
public static class CoinShares
{
    public const int MaxCoins = 12;

    /// <summary>gold's per coin share over at most <see cref="MaxCoins"/> coins, e.g. Split(23) gives eleven coins of 2 and one of 1 (23 / 12, and the first 23 % 12 coins get one extra).</summary>
    public static int[] Split(int gold) => Split(gold, MaxCoins);

    /// <summary>Splits gold over at most maxCoins coins, gold / n per coin plus one for the first gold mod n; empty when gold or maxCoins is not positive.</summary>
    public static int[] Split(int gold, int maxCoins)
    {
        if (gold <= 0 || maxCoins <= 0)
        {
            return Array.Empty<int>();
        }
        // Capping the count at gold gives every coin at least 1.
        int n = Math.Min(gold, maxCoins);
        var coins = new int[n];
        for (int i = 0; i < n; i++)
        {
            // The first gold % n coins take one extra each, so the shares always sum to gold.
            coins[i] = gold / n + (i < gold % n ? 1 : 0);
        }
        return coins;
    }
}
