using System;
using MonsterChess.Content;
using MonsterChess.Meta.Run;

namespace MonsterChess.Meta.Upgrades;

/// <summary>Pure rewards-and-effect rules for the upgrade tree: decides what an act is worth and what each unit of a rank is worth.</summary>
public static class UpgradeRules
{
    /// <summary>The reward for an elite.</summary>
    public const int EliteBp = 1;

    public const int VigorPermillePerRank = 5;
    public const int VisitorChancePercentPerRank = 5;
    public const int StoneDropChancePercentPerRank = 7;

    /// <summary>Boss rewards: 1 BP per boss through act 10, then 3 per boss acts 11-20, 4 acts 21-30,
    /// growing for as long as acts do</summary>
    public static int BossBp(int act) => act <= 10 ? 1 : 2 + ((act - 1) / 10);

    /// <summary>Only bosses and elites are worth BP; every other encounter earns nothing</summary>
    public static int BpFor(NodeKind kind, int act) => kind switch
    {
        NodeKind.Boss => BossBp(act),
        NodeKind.Elite => EliteBp,
        _ => 0,
    };

    /// <summary>What a rank of each kind is worth - basis of each kind's semantics</summary>
    public static int Effect(UpgradeKind kind, int ranks) => kind switch
    {
        UpgradeKind.Gold => ranks,
        UpgradeKind.Backpack => 1 + ranks,
        UpgradeKind.Vigor => ranks * VigorPermillePerRank,
        UpgradeKind.Interest => ranks,
        UpgradeKind.Socket => 1 + ranks,
        UpgradeKind.Tutor => 1 + ranks,
        UpgradeKind.Visitor => ranks * VisitorChancePercentPerRank,
        UpgradeKind.StoneDrop => ranks * StoneDropChancePercentPerRank,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
    };
}
