/*
 * Builds the starting state of a run from permanent upgrade ranks: each kind's ranks are summed
 * over all its definitions and turned into a value by UpgradeRules.Effect, and the offered
 * loadouts and amulets are cut down to the slot counts that Backpack and Socket ranks give.
 */
using System.Collections.Generic;
using System.Linq;
using MonsterChess.Content;
using MonsterChess.Meta.Run;

namespace MonsterChess.Meta.Upgrades;

/// <summary>What the player holds when a run begins, drafted from the permanent upgrades.
/// Slot counts: picks beyond the granted slots are simply not granted.</summary>
public sealed record RunStart(
    int Gold, int LeadLevel,
    int VigorPermille, int InterestCap, int VisitorChancePercent, int StoneDropChancePercent,
    IReadOnlyList<LoadoutSpec> Loadouts, IReadOnlyList<string> Amulets
)
{
    /// <summary>
    /// The state with no upgrades at all; LeadLevel 1 matches Tutor's effect at zero ranks.
    /// </summary>
    public static RunStart None { get; } = new(0, 1, 0, 0, 0, 0, System.Array.Empty<LoadoutSpec>(), System.Array.Empty<string>());

    public static int Slots(UpgradeProgress progress, IReadOnlyList<UpgradeDef> upgrades, UpgradeKind kind) =>
        UpgradeRules.Effect(kind, Ranks(progress, upgrades, kind));

    /// <summary>
    /// Several definitions may share a kind, so their ranks add up, each capped at its MaxRanks:
    /// two Gold upgrades at ranks 2 and 3 give 5.
    /// </summary>
    static int Ranks(UpgradeProgress progress, IReadOnlyList<UpgradeDef> upgrades, UpgradeKind kind)
    {
        int total = 0;
        foreach (var u in upgrades) if (u.Kind == kind) total += System.Math.Min(progress.Rank(u.Id), u.MaxRanks);
        return total;
    }

    public static RunStart From(UpgradeProgress progress, IReadOnlyList<UpgradeDef> upgrades,
        IReadOnlyList<LoadoutSpec> loadouts, IReadOnlyList<string> amulets)
    {
        int gold = UpgradeRules.Effect(UpgradeKind.Gold, Ranks(progress, upgrades, UpgradeKind.Gold));
        int leadLevel = UpgradeRules.Effect(UpgradeKind.Tutor, Ranks(progress, upgrades, UpgradeKind.Tutor));
        int vigor = UpgradeRules.Effect(UpgradeKind.Vigor, Ranks(progress, upgrades, UpgradeKind.Vigor));
        int interestCap = UpgradeRules.Effect(UpgradeKind.Interest, Ranks(progress, upgrades, UpgradeKind.Interest));
        int visitors = UpgradeRules.Effect(UpgradeKind.Visitor, Ranks(progress, upgrades, UpgradeKind.Visitor));
        int stoneDrop = UpgradeRules.Effect(UpgradeKind.StoneDrop, Ranks(progress, upgrades, UpgradeKind.StoneDrop));

        // Duplicates are dropped before the slot limit applies, so a repeated pick never takes a
        // slot; with 1 Backpack rank there are 2 slots, keeping the first two distinct loadouts in
        // input order.
        var grantedLoadouts = loadouts.Distinct().Take(Slots(progress, upgrades, UpgradeKind.Backpack));
        var grantedAmulets = amulets.Distinct().Take(Slots(progress, upgrades, UpgradeKind.Socket));
        return new RunStart(gold, leadLevel, vigor, interestCap, visitors, stoneDrop, grantedLoadouts.ToArray(), grantedAmulets.ToArray());
    }
}
