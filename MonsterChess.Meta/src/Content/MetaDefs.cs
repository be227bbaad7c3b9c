using MonsterChess.Meta.Run;

namespace MonsterChess.Content;

/// <summary>How an achievement reads: a tally shows its count once unlocked, a goal its progress toward the target.</summary>
public enum AchievementKind { Tally, Goal }

/// <summary>
/// An achievement: unlocked once its counter reaches the target; it may reward a loadout or an amulet
/// (by id) for later runs.
/// </summary>
public sealed record AchievementDef(
    string Id, string Name, string Text, AchievementKind Kind, string Counter, long Target,
    string? RewardLoadout = null, string? RewardAmulet = null);

/// <summary>The kinds of permanent upgrade; ranks of one kind add up.</summary>
public enum UpgradeKind { Gold, Backpack, Vigor, Interest, Socket, Tutor, Visitor, StoneDrop }

/// <summary>A permanent upgrade: its ranks and the price of each next rank, indexed by the rank held.</summary>
public sealed record UpgradeDef(string Id, string Name, string Text, UpgradeKind Kind, int MaxRanks, IReadOnlyList<int> Prices);

/// <summary>What a loadout hands out at the start of a run.</summary>
public enum LoadoutItem { RandomTm, RandomStone, Potion, Vitamin, Ether, MaxEther, Pokeball, GreatBall, UltraBall, PremierBall }

/// <summary>A loadout: so many of one item, granted when a run starts.</summary>
public sealed record LoadoutSpec(string Id, LoadoutItem Item, int Count);

/// <summary>A fixed elite team, met from <see cref="FromAct"/> on.</summary>
public sealed record EliteSquad(string Name, int FromAct, IReadOnlyList<EncounterUnit> Units);
