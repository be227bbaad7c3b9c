using MonsterChess.Content;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Run;

/// <summary>
/// Tier-two shinies. A species stored at tier two runs at a share of its full tier-three power,
/// worked out from the base totals of the tier-three species. An enemy carries that share raised
/// by a tenth, and so does a monster you own. A tier-two shiny is caught at tier three.
/// </summary>
public static class ShinyBoost
{
    /// <summary>A tier-two shiny's stored value.</summary>
    public const int BoostedTier = 2;

    /// <summary>The tier a boosted monster is caught at.</summary>
    public const int TargetTier = 3;

    /// <summary>
    /// The sum and the count of the base totals of the species stored at tier three that have no
    /// further evolutions — the inputs to the boost curve's average.
    /// </summary>
    public static (int Total, int Count) TierThreeTotals(SpeciesCatalog catalog, IReadOnlyDictionary<int, int> tiers)
    {
        // Only tier-three species with no further evolutions count, so a tier-three species that
        // still evolves does not enter the average.
        int[] values = tiers.Where(entry => entry.Value == TargetTier && catalog.ById(entry.Key).Evolutions.Count == 0)
            .Select(entry => catalog.ById(entry.Key).BaseTotal).ToArray();
        // With no qualifying species the count is 0; what the curve does with that is left to
        // RunRules.TierTwoShinyPercent.
        return (values.Sum(), values.Length);
    }

    /// <summary>
    /// The share of full tier-three power a species' tier-two shiny runs at (100 = its normal
    /// power, which is also what every species not stored at tier two gets).
    /// </summary>
    public static int Percent(SpeciesCatalog catalog, IReadOnlyDictionary<int, int> tiers, int speciesId)
    {
        // A species missing from the tier map reads as tier 0 and so keeps full power.
        if (tiers.GetValueOrDefault(speciesId) != BoostedTier) return 100;
        (int tierThreeTotal, int tierThreeCount) = TierThreeTotals(catalog, tiers);
        return RunRules.TierTwoShinyPercent(catalog.ById(speciesId).BaseTotal, tierThreeTotal, tierThreeCount);
    }

    /// <summary>
    /// Scales a unit's stats by its tier-two share, returning the same stats untouched when the
    /// share is 100.
    /// </summary>
    public static UnitStats Apply(UnitStats stats, SpeciesCatalog catalog, IReadOnlyDictionary<int, int> tiers, int speciesId)
    {
        // The share is worked out afresh on each call, summing the tier-three totals every time.
        int percent = Percent(catalog, tiers, speciesId);
        // Skipping the scaling at 100 keeps unboosted stats exactly as given, with no rounding
        // step.
        return percent == 100 ? stats : RunRules.TierTwoShinyStats(stats, percent);
    }

    /// <summary>The percentage of full power a boosted enemy's stats total: its share raised by a tenth.</summary>
    public static int EnemyTotalPercent(SpeciesCatalog catalog, IReadOnlyDictionary<int, int> tiers, int speciesId)
        => Percent(catalog, tiers, speciesId) * 110 / 100;

    /// <summary>
    /// The percentage of full power a monster you own stats total: the same tenth an enemy carries.
    /// </summary>
    public static int OwnedTotalPercent(SpeciesCatalog catalog, IReadOnlyDictionary<int, int> tiers, int speciesId)
        => Percent(catalog, tiers, speciesId) * 110 / 100;

    /// <summary>
    /// The tier a catch records on the catcher's side. Tier-two shinies are caught at the target
    /// tier, never at their stored 2.
    /// </summary>
    public static int CatchTier(int tier) => tier == BoostedTier ? TargetTier : tier;
}
