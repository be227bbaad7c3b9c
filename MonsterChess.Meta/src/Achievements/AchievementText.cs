/*
 * Renders an achievement's progress text from its definition and counter value, always with
 * invariant culture; a tally shows its count only once unlocked, and any other kind shows progress
 * only while locked with a target above one, otherwise an empty string.
 */
using System.Globalization;
using MonsterChess.Content;

namespace MonsterChess.Meta.Achievements;

/// <summary>
/// The one renderer for an achievement's progress text.
/// </summary>
public static class AchievementText
{
    public static string Status(AchievementDef def, long value)
    {
        // Same rule as AchievementProgress.IsUnlocked: reaching the target exactly counts.
        bool unlocked = value >= def.Target;
        // Battle minutes render as whole hours, rounded down: 150 of 600 gives "2h/10h".
        return def.Kind switch
        {
            AchievementKind.Tally when unlocked => string.Create(CultureInfo.InvariantCulture, $"×{value}"),
            AchievementKind.Tally => "",
            _ when unlocked || def.Target == 1 => "",
            _ => def.Counter switch
            {
                AchievementCounters.BestAct => string.Create(CultureInfo.InvariantCulture, $"act {value}/{def.Target}"),
                AchievementCounters.BattleMinutes => string.Create(CultureInfo.InvariantCulture,
                    $"{value / 60}h/{def.Target / 60}h"),
                _ => string.Create(CultureInfo.InvariantCulture, $"{value}/{def.Target}"),
            },
        };
    }
}
