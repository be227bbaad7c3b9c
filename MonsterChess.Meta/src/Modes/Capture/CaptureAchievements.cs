using MonsterChess.Meta.Achievements;
using MonsterChess.Meta.Run;
using MonsterChess.Content;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Modes.Capture;

/// <summary>Capture-mode achievement lists from summaries and server-owned player data.</summary>
public static class CaptureAchievements
{
    /// <summary>Catches taken in one battle for a big-catch credit.</summary>
    public const int FullHouseCatches = 5;

    /// <summary>Board headcount for a clean-sweep credit.</summary>
    public const int CleanSweepBoard = 3;

    private const int LastKantoDex = 151;
    private const int LastJohtoDex = 251;

    /// <summary>Lifetime lists earned by one resolved battle's catch attempts.</summary>
    public static AchievementDelta FromCatches(CaptureReport capture, BattleContext before)
    {
        // Only successful rolls count toward sweeps, giant and lured credits; failed throws on the
        // same enemy are ignored.
        var caught = capture.Captures.Where(c => c.Caught).ToArray();
        // A sweep needs at least three enemies and a distinct catch on every index, so two catches
        // of one enemy never stand in for another.
        var sweep = before.Enemies.Count >= CleanSweepBoard
            && caught.Select(c => c.EnemyIndex).Distinct().Count() == before.Enemies.Count;
        // Any one qualifying Poké Ball catch earns the single lucky-throw credit below; more
        // catches in the same battle add nothing.
        var lucky = caught.Count(c => c.Kind == BallKind.Poke && (before.Mythicals.Contains(c.SpeciesId) || Giant(c) != GiantSize.None));
        return new AchievementDelta()
            .Add(AchievementCounters.BigCatches, capture.Caught.Count >= FullHouseCatches ? 1 : 0)
            .Add(AchievementCounters.ShiniesCaught, capture.ShinyCaught.Count)
            .Add(AchievementCounters.ShinyDoubles, capture.ShinyCaught.Count >= 2 ? 1 : 0)
            .Add(AchievementCounters.MythicalsCaught, capture.Caught.Count(before.Mythicals.Contains))
            .Add(AchievementCounters.GiantsCaught, caught.Count(c => Giant(c) != GiantSize.None))
            .Add(AchievementCounters.HugeCaught, caught.Count(c => Giant(c) == GiantSize.Huge))
            .Add(AchievementCounters.CleanSweeps, sweep ? 1 : 0)
            .Add(AchievementCounters.LuckyThrows, lucky > 0 ? 1 : 0)
            .Add(AchievementCounters.LuredCatches, caught.Count(c => c.EnemyIndex < before.Enemies.Count && before.Enemies[c.EnemyIndex].Lured));

        // Guards an index past the pre-battle enemy list by treating it as not giant.
        Meta.Run.GiantSize Giant(CaptureRoll roll)
            => roll.EnemyIndex < before.Enemies.Count ? before.Enemies[roll.EnemyIndex].Giant : Meta.Run.GiantSize.None;
    }

    private static readonly int[] LegendaryBirds = { 144, 145, 146 };
    private static readonly int[] GeneticPair = { 150, 151 };

    /// <summary>Lifetime values observed from the complete player shelf after a successful deposit.</summary>
    public static AchievementDelta FromRanch(int herdPermille)
        => new AchievementDelta().Add(AchievementCounters.Ranches, 1).Best(AchievementCounters.BestHerdPermille, herdPermille);

    /// <summary>
    /// Lifetime values observed from the complete player deposit. The deposit owns
    /// catches, PC boxes, shinies, research, and Dex progress across every run.
    /// </summary>
    public static AchievementDelta FromDeposit(Deposit deposit, Content.SpeciesCatalog catalog)
    {
        // Every counter uses Best, so a smaller deposit never lowers a recorded value.
        var delta = new AchievementDelta()
            .Best(AchievementCounters.PcBoxSpecies, deposit.Counts.Keys.Count(id => deposit.Unlocked(id)))
            .Best(AchievementCounters.KantoPcBoxSpecies, deposit.Counts.Keys.Count(id => id <= LastKantoDex && deposit.Unlocked(id)))
            .Best(AchievementCounters.JohtoPcBoxSpecies, deposit.Counts.Keys.Count(id => id > LastKantoDex && id <= LastJohtoDex && deposit.Unlocked(id)))
            .Best(AchievementCounters.SpeciesCaught, deposit.Counts.Count(c => c.Value > 0))
            .Best(AchievementCounters.KantoSpeciesCaught, deposit.Counts.Count(c => c.Key <= LastKantoDex && c.Value > 0))
            .Best(AchievementCounters.JohtoSpeciesCaught, deposit.Counts.Count(c => c.Key > LastKantoDex && c.Key <= LastJohtoDex && c.Value > 0))
            .Best(AchievementCounters.Catches, deposit.Counts.Values.Sum())
            .Best(AchievementCounters.LegendaryBirds, LegendaryBirds.Count(id => deposit.Caught(id) > 0))
            .Best(AchievementCounters.GeneticPair, GeneticPair.Count(id => deposit.Caught(id) > 0));
        // Type totals use long so summing catch counts across every species cannot overflow int.
        var types = new Dictionary<ElementType, long>();
        // A species of two types adds its count to both, so type totals can sum past the catch
        // total.
        foreach (var (id, count) in deposit.Counts)
            foreach (var type in BattleContext.Types(catalog.ById(id)))
                types[type] = types.GetValueOrDefault(type) + count;
        foreach (var (type, count) in types)
            delta.Best(AchievementCounters.CaughtType(type), count);
        return delta;
    }
}
