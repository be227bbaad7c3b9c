using MonsterChess.Meta.Modes;

namespace MonsterChess.Meta.Run;

/// <summary>The summary of a battle's outcome.</summary>
public sealed record BattleReport(
    BattleOutcome Outcome,
    int HpLost,
    int GoldGained,
    IReadOnlyList<LevelUp> LevelUps,
    IReadOnlyList<BoardItem> Drops,
    IReadOnlyList<int> PotionSaves,
    int CoachGold = 0,
    ModeReport Mode = null,
    int Interest = 0)
{
    /// <summary>Experience gained, keyed by unit.</summary>
    public IReadOnlyDictionary<int, int> XpGains { get; init; }
        = new Dictionary<int, int>();

    /// <summary>BP banked this battle.</summary>
    public int Bp { get; init; }

    /// <summary>Gold lost to the Mimic.</summary>
    public int MimicLoss { get; init; }
}
