using MonsterChess.Content;
using MonsterChess.Meta.Bots;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using Xunit;
using static MonsterChess.Tests.Run.RunTests;

namespace MonsterChess.Tests.Bots;

/// <summary>Capture runs played by the bot to their end, recorded and summed up, on the shipped data.</summary>
public class RunRecorderTests
{
    private const int Steps = 5000;

    private static RunRecord Record(RoguelikeRun run, int steps = Steps) => RunRecorder.Record(run, new CaptureBot(GameData.Amulets), steps);

    [Fact]
    public void RecordsACaptureRunToItsLoss()
    {
        var run = NewRun(22);
        var record = Record(run);

        Assert.Equal((RunPhase.Lost, 0), (run.Phase, run.Hp));
        var node = run.CurrentNode!;
        Assert.Equal((run.Act, node.Floor, node.Kind == NodeKind.Boss, run.Depth), (record.Act, record.Floor, record.DiedAtBoss, record.Depth));
        // Every battle fought is one resolve; each act past the first took a boss win.
        Assert.Equal(run.Journal.Entries.Count(e => e.Name == "ResolveBattle"), record.BattlesWon + record.BattlesLost + record.BattlesDrawn);
        Assert.True(record.BattlesWon >= Math.Max(1, run.Act - 1));
        Assert.True(record.BattlesLost >= 1);
        // An entry per act reached; the first act is entered with the opening HP and gold.
        Assert.True(run.Act >= 2);
        Assert.Equal(Enumerable.Range(1, run.Act), record.ActEntries.Select(e => e.Act));
        Assert.Equal(new ActEntry(1, 20, 6), record.ActEntries[0]);
        Assert.Equal((run.Journal.Entries.Count(e => e.Name == "Evolve"), run.Party.TmsLearntCount, run.Amulets.Sum(a => a.Count), run.Journal.Entries.Count),
            (record.EvolvedMonsters, record.TmsLearnt, record.Amulets, record.Intents));
    }

    [Fact]
    public void TheSameSeedGivesTheSameRecordAndTheCapStopsARun()
    {
        var (first, second) = (Record(NewRun(2)), Record(NewRun(2)));
        Assert.Equal(first with { ActEntries = [] }, second with { ActEntries = [] });
        Assert.Equal(first.ActEntries, second.ActEntries);

        // Three screens: the starter, the first travel, the first battle; the run goes on.
        var run = NewRun(2);
        var capped = Record(run, 3);
        Assert.Equal(RunPhase.OnMap, run.Phase);
        Assert.Equal((1, 1, false, 1), (capped.Act, capped.Depth, capped.DiedAtBoss, capped.BattlesWon + capped.BattlesLost + capped.BattlesDrawn));
    }

    [Fact]
    public void RunStatsSumUpRecordedRunsByAct()
    {
        var records = new ulong[] { 2, 4, 23, 24 }.Select(seed => Record(NewRun(seed))).ToArray();
        var stats = RunStats.From(records);

        var acts = Enumerable.Range(1, records.Max(r => r.Act)).ToArray();
        Assert.Contains(records, r => r.DiedAtBoss);
        Assert.Equal(acts.Select(a => records.Count(r => r.Act == a)), stats.DeathsByAct);
        Assert.Equal(acts.Select(a => records.Count(r => r.Act == a && r.DiedAtBoss)), stats.BossDeathsByAct);
        int LowerMedian(Func<RunRecord, int> of) => records.Select(of).Order().ElementAt((records.Length - 1) / 2);
        Assert.Equal((LowerMedian(r => r.Floor), LowerMedian(r => r.Act), LowerMedian(r => r.Depth)),
            (stats.MedianDeathFloor, stats.MedianAct, stats.MedianDepth));
        // Every run that reached an act brought an entry into it.
        Assert.Equal(acts.Select(a => records.Count(r => r.Act >= a)), stats.Acts.Select(a => a.Runs));
        Assert.Equal(records.Sum(r => r.BattlesWon) * 10 / records.Length, stats.WonBattlesTenths);
    }
}
