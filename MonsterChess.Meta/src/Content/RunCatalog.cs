namespace MonsterChess.Content;

/// <summary>
/// The species a run draws from: the starters, every species it can meet (evolved forms included),
/// the base species of each shop band (index t-1 holds band t; band 7 is Mythical) and each pool
/// species' band.
/// </summary>
public sealed record RunCatalog(
    IReadOnlyList<int> Starters,
    IReadOnlyCollection<int> Pool,
    IReadOnlyList<IReadOnlyList<int>> ShopByTier,
    IReadOnlyDictionary<int, int> Tiers);
