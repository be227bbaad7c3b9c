using System.Collections.Generic;
using System.Linq;

namespace MonsterChess.Meta.Bots;

/// <summary>death statistics for a set of run records</summary>
/// <param name="Runs">number of records</param>
/// <param name="DeathsByAct">deaths per act at index act - 1, up to the highest act any run reached</param>
/// <param name="BossDeathsByAct">deaths that happened in their act's boss battle</param>
/// <param name="MedianDeathFloor">midpoint of the sorted death floors, lower median on even counts; 0 for no runs</param>
/// <param name="MedianAct">lower median of the death acts; 0 for no runs</param>
/// <param name="MedianDepth">lower median of the death depths; 0 for no runs</param>
/// <param name="EarlyDeaths">deaths with depth at or below <see cref="EarlyDepth" /></param>
/// <param name="Acts">per-act entry counts with average hp and gold in tenths; empty for no runs</param>
/// <param name="EvolvedTenths">evolved monsters per run, as tenths of a count, truncated</param>
/// <param name="TmsTenths">TMs learnt per run, in tenths</param>
/// <param name="AmuletsTenths">amulets obtained per run, in tenths</param>
/// <param name="WonBattlesTenths">battles won per run, in tenths</param>
/// <param name="LostBattlesTenths">battles lost per run, in tenths</param>
/// <param name="DrawnBattlesTenths">battles drawn per run, in tenths</param>
public sealed record RunStats(int Runs, IReadOnlyList<int> DeathsByAct, IReadOnlyList<int> BossDeathsByAct,
    int MedianDeathFloor, int MedianAct, int MedianDepth, int EarlyDeaths, IReadOnlyList<ActAverage> Acts,
    int EvolvedTenths, int TmsTenths, int AmuletsTenths, int WonBattlesTenths, int LostBattlesTenths,
    int DrawnBattlesTenths)
{
    /// <summary>deaths at or below this depth count as barely played and are reported separately</summary>
    public const int EarlyDepth = 3;

    /// <summary>computes the statistics for the given records</summary>
    public static RunStats From(IReadOnlyList<RunRecord> records)
    {
        // Max throws on an empty sequence, so no runs gives zero-length arrays and no act
        // averages.
        var maxAct = records.Count == 0 ? 0 : records.Max(r => r.Act);
        var deaths = new int[maxAct];
        var boss = new int[maxAct];
        foreach (var r in records)
        {
            // Act numbers must be at least 1, or the index goes out of range. None can exceed
            // maxAct, since maxAct is their maximum.
            deaths[r.Act - 1]++;
            if (r.DiedAtBoss)
                boss[r.Act - 1]++;
        }

        var acts = new List<ActAverage>();
        for (var act = 1; act <= maxAct; act++)
        {
            // Entries whose act is above maxAct are never counted. An act with no entries reports
            // a count of 0 and averages of 0.
            var entries = records.SelectMany(r => r.ActEntries).Where(e => e.Act == act).ToArray();
            acts.Add(new ActAverage(act, entries.Length, Tenths(entries.Sum(e => e.Hp), entries.Length),
                Tenths(entries.Sum(e => e.Gold), entries.Length)));
        }

        // With no runs, n is 0 and every per-run average comes out as 0.
        var n = records.Count;
        return new RunStats(n, deaths, boss, LowerMedian(records.Select(r => r.Floor)),
            LowerMedian(records.Select(r => r.Act)), LowerMedian(records.Select(r => r.Depth)),
            records.Count(r => r.Depth <= EarlyDepth), acts,
            Tenths(records.Sum(r => r.EvolvedMonsters), n), Tenths(records.Sum(r => r.TmsLearnt), n),
            Tenths(records.Sum(r => r.Amulets), n), Tenths(records.Sum(r => r.BattlesWon), n),
            Tenths(records.Sum(r => r.BattlesLost), n), Tenths(records.Sum(r => r.BattlesDrawn), n));
    }

    static int LowerMedian(IEnumerable<int> values)
    {
        var sorted = values.OrderBy(v => v).ToArray();
        // The index (length - 1) / 2 picks the lower of the two middle values on even counts, so
        // four values give index 1. An empty input returns 0.
        return sorted.Length == 0 ? 0 : sorted[(sorted.Length - 1) / 2];
    }

    /// <summary>
    /// The total is multiplied by ten before the integer division, which keeps one truncated
    /// decimal. For example, 7 over 3 runs gives 23, read as 2.3. A zero count gives 0 instead of
    /// throwing.
    /// </summary>
    static int Tenths(long total, int count) => count == 0 ? 0 : (int)(total * 10 / count);
}
