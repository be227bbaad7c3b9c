namespace MonsterChess.Meta;

/// <summary>The two owned-monster counts: what the board seats at once, what the bench stores.</summary>
public sealed record PartyLimits(int BoardCapacity, int BenchSlots)
{
    /// <summary>The bench's ceiling.</summary>
    public const int MaxBenchSlots = 12;

    /// <summary>Six on the board, eight on the bench.</summary>
    public static PartyLimits Standard { get; } = new(6, 8);
}
