/*
 * Runs the meta layer from a live run to a saved file and back. Fight drives a run node by node
 * the way the game does, and its achievement delta feeds AchievementProgress. Rewards and
 * UpgradeProgress then turn into the next RunStart, and each test checks the effect on a fresh
 * run. The remaining theories pin down single rules in isolation: status and effect text, BP per
 * node and act, counter names for light and weather, and the loading of both file versions.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Achievements;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Upgrades;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Achievements;

/// <summary>What carries from run to run: achievements, their rewards, BP and upgrades.</summary>
public class MetaProgressTests
{
    /// <summary>
    /// Every run here is built from this one seed, so two calls to NewRun give the same starting
    /// party; the gold comparison in the BP test relies on that.
    /// </summary>
    private const ulong Seed = 1;

    /// <summary>A lead of this level wins its battles, so the tests reach the nodes that pay.</summary>
    private static readonly RunStart StrongLead = RunStart.None with { LeadLevel = 100 };

    /// <summary>
    /// Picks the first listed starter, since a run refuses to travel or fight before one is chosen;
    /// a null start gives the run's default start.
    /// </summary>
    private static RoguelikeRun NewRun(RunStart? start = null)
    {
        var run = new RoguelikeRun(Seed, GameData.Catalog, Tms.Library, GameData.Run, GameData.Amulets,
            GameData.Events, start: start, squads: GameData.Squads);
        Assert.True(run.ChooseStarter(GameData.Run.Starters[0]).Ok);
        return run;
    }

    /// <summary>Travels to a node and fights its battle as the game does, returning the achievements' delta.</summary>
    private static AchievementDelta Fight(RoguelikeRun run, MapNode node)
    {
        Assert.True(run.Travel(node.Id).Ok);
        // The context is taken before the battle starts and AfterBattle after it resolves;
        // AchievementEvents needs both sides to tell what the fight changed.
        var before = BattleContext.Before(run, GameData.Run);
        var prepared = run.TryStartBattle(out var refused);
        // On refusal the assert message shows the reason that TryStartBattle gave back.
        Assert.True(prepared is not null, refused.ToString());
        var result = BattleSimulator.Run(prepared.Setup);
        var report = run.ResolveBattle(result);
        return AchievementEvents.FromBattle(before, report, result, AfterBattle.Of(run));
    }

    [Fact]
    public void A_battle_won_in_a_run_unlocks_an_achievement_whose_loadout_reaches_the_next_start()
    {
        var progress = new AchievementProgress();
        var run = NewRun(StrongLead);
        // Apply returns only the definitions that this delta newly unlocked, so a single first win
        // should yield exactly first_win.
        var unlocked = progress.Apply(Fight(run, run.ReachableNodes()[0]), GameData.Achievements);

        Assert.Equal(["first_win"], unlocked.Select(d => d.Id));
        Assert.Equal(1, progress.Value(AchievementCounters.BestAct));
        var loadouts = Rewards.Loadouts(progress, GameData.Achievements);
        Assert.Equal(["great_balls"], loadouts);
        Assert.Equal("first_win", Rewards.SourceOfLoadout("great_balls", GameData.Achievements)?.Id);

        // Builds the next start the way the game does: upgrade ranks (none here), the loadouts the
        // achievements unlocked, and their amulets. The grant then shows up as Great Balls on the
        // capture extension.
        var start = RunStart.From(new UpgradeProgress(), GameData.Upgrades,
            loadouts.Select(id => GameData.Loadouts.Single(l => l.Id == id)).ToArray(),
            Rewards.Amulets(progress, GameData.Achievements));
        var next = NewRun(start);
        var granted = GameData.Loadouts.Single(l => l.Id == "great_balls").Count;
        Assert.Equal(granted, ((CaptureExtension)next.Extension).BallsOf(BallKind.Great));
    }

    [Fact]
    public void Bp_earned_in_a_run_buys_a_rank_that_shows_in_the_next_start()
    {
        // Fights on to the first won elite or boss, the nodes that pay BP.
        var run = NewRun(StrongLead);
        // Wild nodes pay no BP, so the loop keeps fighting and prefers an elite or boss whenever
        // one is reachable. StrongLead keeps every fight a win, which lets the loop reach a paying
        // node.
        while (run.BpEarned == 0)
        {
            var next = run.ReachableNodes();
            Fight(run, next.FirstOrDefault(n => n.Kind is NodeKind.Elite or NodeKind.Boss) ?? next[0]);
        }

        var upgrades = new UpgradeProgress();
        upgrades.Credit(run.BpEarned);
        var pouch = GameData.Upgrades.Single(u => u.Kind == UpgradeKind.Gold);
        Assert.True(upgrades.Buy(pouch));
        Assert.Equal(1, upgrades.Rank(pouch.Id));

        var start = RunStart.From(upgrades, GameData.Upgrades, [], []);
        // The run built from the default start gives the base gold, so the difference between the
        // two runs is exactly the rank-1 Gold effect.
        Assert.Equal(NewRun().Party.Gold + UpgradeRules.Effect(UpgradeKind.Gold, 1), NewRun(start).Party.Gold);
    }

    [Fact]
    public void Achievement_progress_survives_its_bytes_and_a_tampered_file_is_refused()
    {
        var progress = new AchievementProgress();
        progress.Apply(new AchievementDelta().Add(AchievementCounters.Wins, 3).Best(AchievementCounters.BestAct, 4),
            GameData.Achievements);
        byte[] file = progress.ToBytes();

        var loaded = AchievementProgress.FromBytes(file);
        Assert.Equal(3, loaded.Value(AchievementCounters.Wins));
        Assert.Equal(4, loaded.Value(AchievementCounters.BestAct));
        // Flipping one bit of the stored bytes must make FromBytes fall back to empty progress
        // rather than throw, so Wins reads 0.
        file[6] ^= 1;
        Assert.Equal(0, AchievementProgress.FromBytes(file).Value(AchievementCounters.Wins));
    }

    [Theory]
    [InlineData(1, false, true)]  // the first file version: no species baseline
    [InlineData(2, false, true)]  // the current version
    [InlineData(2, true, false)]  // a changed byte fails the MAC
    [InlineData(3, false, false)] // a signed file of an unknown version
    public void Upgrade_progress_reads_both_file_versions_and_refuses_others(byte version, bool tamper, bool loads)
    {
        var saved = new UpgradeProgress();
        saved.Credit(9);
        Assert.True(saved.Buy(GameData.Upgrades[0]));
        saved.RememberPicks(["potions"], ["amulet_gold"]);
        saved.RecordSpeciesBaseline(42);
        // Credit 9 is enough for the first rank of Upgrades[0], and that purchase is asserted. The
        // baseline of 42 is recorded even when saving at version 1, which has no field for it.
        byte[] file = saved.ToBytesAtVersion(version);
        if (tamper) file[6] ^= 1;

        var loaded = UpgradeProgress.FromBytes(file);
        Assert.Equal(loads ? saved.Balance : 0, loaded.Balance);
        Assert.Equal(loads ? saved.Lifetime : 0, loaded.Lifetime);
        Assert.Equal(loads ? 1 : 0, loaded.Rank(GameData.Upgrades[0].Id));
        Assert.Equal(loads ? ["potions"] : [], loaded.LastLoadouts);
        Assert.Equal(loads ? ["amulet_gold"] : [], loaded.LastAmulets);
        // A version-1 file loads every other field, but its species baseline reads 0. A refused
        // file leaves every field at zero or empty.
        Assert.Equal(loads && version >= 2 ? 42 : 0, loaded.SpeciesBaseline);
    }

    /// <summary>
    /// Tally shows ×count once the target is reached, and nothing before it. Goal shows
    /// value/target until reached, and nothing once reached or at a target of 1. For best-act the
    /// text reads act 2/5, and 125 of 600 battle minutes read as 2h/10h.
    /// </summary>
    [Theory]
    [InlineData(AchievementKind.Tally, "wins", 1, 3, "×3")]
    [InlineData(AchievementKind.Tally, "wins", 5, 2, "")]
    [InlineData(AchievementKind.Goal, "wins", 10, 3, "3/10")]
    [InlineData(AchievementKind.Goal, "wins", 10, 10, "")]
    [InlineData(AchievementKind.Goal, "wins", 1, 0, "")]
    [InlineData(AchievementKind.Goal, "best-act", 5, 2, "act 2/5")]
    [InlineData(AchievementKind.Goal, "battle-minutes", 600, 125, "2h/10h")]
    public void Status_text_depends_on_kind_target_and_counter(AchievementKind kind, string counter, long target,
        long value, string expected) =>
        Assert.Equal(expected, AchievementText.Status(new AchievementDef("a", "A", "", kind, counter, target), value));

    [Fact]
    public void Progress_adds_keeps_bests_counts_kinds_and_reports_an_unlock_once()
    {
        var defs = new[]
        {
            new AchievementDef("w", "W", "", AchievementKind.Goal, "wins", 2),
            new AchievementDef("v", "V", "", AchievementKind.Goal, "kinds:visitor-", 2),
        };
        var progress = new AchievementProgress();
        var delta = new AchievementDelta().Add("wins").Best("best-act", 3)
            .Add(AchievementCounters.Visitor("healer")).Add(AchievementCounters.Visitor("healer"));

        Assert.Empty(progress.Apply(delta, defs));
        // The second apply brings wins to 2 and unlocks w. Best-act stays 3 because a lower best
        // of 1 does not replace it. The kinds counter reads 1 because the healer visited four
        // times counts as one kind.
        Assert.Equal(["w"], progress.Apply(delta.Concat(new AchievementDelta().Best("best-act", 1)), defs).Select(d => d.Id));
        Assert.Equal(3, progress.Value("best-act"));
        Assert.Equal(1, progress.Value("kinds:visitor-"));
        // A second kind, merchant, brings the kinds counter to its target of 2 and unlocks v.
        Assert.Equal(["v"], progress.Apply(new AchievementDelta().Add(AchievementCounters.Visitor("merchant")), defs)
            .Select(d => d.Id));
        // Wins reaches 3 here, but w was reported already, so nothing is reported again.
        Assert.Empty(progress.Apply(delta, defs));
    }

    [Fact]
    public void Ranks_cost_their_listed_price_until_max_ranks_and_start_slots_follow_them()
    {
        var backpack = GameData.Upgrades.Single(u => u.Kind == UpgradeKind.Backpack);
        var upgrades = new UpgradeProgress();
        // The credit covers every listed price plus 1, so after the last rank exactly 1 BP should
        // remain.
        upgrades.Credit(backpack.Prices.Sum() + 1);
        for (int rank = 0; rank < backpack.MaxRanks; rank++)
        {
            Assert.Equal(backpack.Prices[rank], upgrades.NextPrice(backpack));
            Assert.True(upgrades.Buy(backpack));
        }

        Assert.Null(upgrades.NextPrice(backpack));
        Assert.False(upgrades.Buy(backpack));
        Assert.Equal(1, upgrades.Balance);
        // Lifetime keeps the whole credit even after spending, while Balance is what is left.
        Assert.Equal(backpack.Prices.Sum() + 1, upgrades.Lifetime);

        var poor = new UpgradeProgress();
        Assert.False(poor.Buy(backpack));
        var picks = GameData.Loadouts.Take(4).ToArray();
        // The expected results show duplicates dropped before the slot count cuts the list. With
        // no ranks one slot keeps only picks[0]; with every rank the four distinct picks are cut
        // to three.
        Assert.Equal(picks[..1], RunStart.From(poor, GameData.Upgrades, [picks[0], picks[0], picks[1]], []).Loadouts);
        Assert.Equal(picks[..3], RunStart.From(upgrades, GameData.Upgrades, [picks[0], picks[0], .. picks], []).Loadouts);
    }

    [Theory]
    [InlineData(UpgradeKind.Gold, 2, "+2 gold")]
    [InlineData(UpgradeKind.Vigor, 3, "+1.5%")]
    [InlineData(UpgradeKind.Vigor, 4, "+2%")]
    [InlineData(UpgradeKind.Tutor, 1, "lv 2")]
    [InlineData(UpgradeKind.Backpack, 0, "1 slot")]
    [InlineData(UpgradeKind.Socket, 1, "2 slots")]
    [InlineData(UpgradeKind.Interest, 1, "+1")]
    [InlineData(UpgradeKind.StoneDrop, 2, "14")]
    public void A_rank_effect_reads_in_its_unit(UpgradeKind kind, int ranks, string expected) =>
        Assert.Equal(expected, UpgradeText.Effect(kind, UpgradeRules.Effect(kind, ranks)));

    /// <summary>
    /// A boss in act 10 pays 1, in act 11 pays 3 and in act 21 pays 4. An elite pays the EliteBp
    /// constant whatever the act, and a wild node pays nothing.
    /// </summary>
    [Theory]
    [InlineData(NodeKind.Boss, 10, 1)]
    [InlineData(NodeKind.Boss, 11, 3)]
    [InlineData(NodeKind.Boss, 21, 4)]
    [InlineData(NodeKind.Elite, 30, UpgradeRules.EliteBp)]
    [InlineData(NodeKind.Wild, 30, 0)]
    public void Bosses_pay_more_bp_by_act_and_only_bosses_and_elites_pay(NodeKind kind, int act, int bp) =>
        Assert.Equal(bp, UpgradeRules.BpFor(kind, act));

    [Theory]
    [InlineData(NodeKind.Boss, TimeOfDay.Night, Weather.Rain, "night-owls weather-win-rain")]
    [InlineData(NodeKind.Boss, TimeOfDay.Dusk, Weather.Sun, "weather-win-sun")]
    [InlineData(NodeKind.Wild, TimeOfDay.Night, Weather.Clear, "growth-spurts")]
    public void A_win_counts_its_node_light_and_weather(NodeKind kind, TimeOfDay light, Weather weather, string counters)
    {
        var before = new BattleContext(kind, 1, [], new HashSet<int>()) { Light = light, Weather = weather };
        // The unit that grows twice has no spawn echo, so it counts as the enemy's.
        BattleEvent[] events = [new UnitGrew(5, 1, 20, 20), new UnitGrew(9, 1, 30, 30)];
        // A winning report with empty lists, Team A as winner, and an after-battle snapshot are
        // enough for AchievementEvents to count the win.
        var delta = AchievementEvents.FromBattle(before, new BattleReport(BattleOutcome.Win, 0, 0, [], [], []),
            new BattleResult(Team.A, 500, [], events), new AfterBattle(0, 0, 1));

        string[] watched = ["night-owls", "growth-spurts", "weather-win-"];
        // Keeps the counters with a positive change whose names start with a watched prefix, in
        // the order the delta lists them. A clear-weather win therefore adds no weather counter,
        // and night-owls comes before the rain counter.
        Assert.Equal(counters.Split(' '), delta.Changes
            .Where(c => c.Value > 0 && watched.Any(c.Counter.StartsWith)).Select(c => c.Counter));
    }
}
