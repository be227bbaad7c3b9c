using MonsterChess.Content;
using MonsterChess.Meta.Achievements;

namespace MonsterChess.Meta.Upgrades;

/// <summary>
/// Only trophies carrying a reward and already unlocked contribute; the definitions list decides
/// order.
/// </summary>
public static class Rewards
{
    /// <summary>The loadouts unlocked trophies grant, in catalogue order.</summary>
    public static IReadOnlyList<string> Loadouts(AchievementProgress progress, IReadOnlyList<AchievementDef> defs) =>
        defs.Where(d => d.RewardLoadout is not null && progress.IsUnlocked(d)).Select(d => d.RewardLoadout!).ToArray();

    /// <summary>The amulets unlocked trophies grant, in catalogue order.</summary>
    public static IReadOnlyList<string> Amulets(AchievementProgress progress, IReadOnlyList<AchievementDef> defs) =>
        defs.Where(d => d.RewardAmulet is not null && progress.IsUnlocked(d)).Select(d => d.RewardAmulet!).ToArray();

    /// <summary>The trophy that grants the given loadout, if any.</summary>
    public static AchievementDef? SourceOfLoadout(string id, IReadOnlyList<AchievementDef> defs) =>
        defs.FirstOrDefault(d => d.RewardLoadout == id);

    /// <summary>The trophy that grants the given amulet, if any.</summary>
    public static AchievementDef? SourceOfAmulet(string id, IReadOnlyList<AchievementDef> defs) =>
        defs.FirstOrDefault(d => d.RewardAmulet == id);
}
