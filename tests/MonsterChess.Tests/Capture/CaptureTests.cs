using MonsterChess.Content;
using MonsterChess.Meta;
using MonsterChess.Meta.Achievements;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Upgrades;
using MonsterChess.Sim.Combat;
using MonsterChess.Tests.Run;
using Xunit;

namespace MonsterChess.Tests.Capture;

/// <summary>Capture mode played through the run's own API on the shipped data.</summary>
public class CaptureTests
{
    /// <summary>A lead of this level wins the opening fights, so the enemies a ball is tied to fall.</summary>
    private static readonly RunStart StrongLead = RunStart.None with { LeadLevel = 20 };

    private static readonly IReadOnlySet<int> Mythicals =
        GameData.Run.Tiers.Where(t => t.Value == 7).Select(t => t.Key).ToHashSet();

    /// <summary>A run past its first battle, placing at a wild node where balls work.</summary>
    private static (RoguelikeRun Run, CaptureExtension Kit) AtSecondWildNode(ulong seed)
    {
        var run = RunTests.NewRun(seed, StrongLead);
        Assert.True(run.ChooseStarter(run.Starters[0]).Ok);
        Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
        Fight(run);
        Assert.True(run.Travel(run.ReachableNodes().First(n => n.Kind == NodeKind.Wild).Id).Ok);
        return (run, (CaptureExtension)run.Extension);
    }

    private static BattleReport Fight(RoguelikeRun run)
    {
        var prepared = run.TryStartBattle(out var started);
        Assert.True(started.Ok, started.Reason);
        return run.ResolveBattle(BattleSimulator.Run(prepared!.Setup));
    }

    [Theory]
    [InlineData(5UL, true)]
    [InlineData(1UL, false)]
    public void A_bought_ball_tied_to_an_enemy_catches_it_or_lets_it_escape(ulong seed, bool caught)
    {
        var (run, kit) = AtSecondWildNode(seed);
        var slot = run.Shop.Slots.ToList().FindIndex(s => s.Offer is PokeballOffer && !s.Sold);
        var kind = ((PokeballOffer)run.Shop.Slots[slot].Offer).Kind;
        var owned = kit.BallsOf(kind);
        Assert.True(run.BuyItem(slot, out _).Ok);
        Assert.Equal(owned + 1, kit.BallsOf(kind));

        Assert.True(kit.SetBall(0, kind).Ok);
        Assert.Equal(owned, kit.BallsOf(kind));
        Assert.Equal([kind], kit.BallsOn(0));
        var species = run.Encounter!.Units[0].SpeciesId;
        var before = BattleContext.Before(run, GameData.Run);
        var party = run.Party.Monsters.Count;
        var report = Fight(run);

        var capture = Assert.IsType<CaptureReport>(report.Mode);
        var roll = Assert.Single(capture.Captures);
        Assert.Equal((0, species, caught, kind), (roll.EnemyIndex, roll.SpeciesId, roll.Caught, roll.Kind));
        Assert.Equal(caught ? new[] { species } : [], capture.Caught);
        Assert.Equal(caught ? [] : new[] { species }, capture.Escaped);
        // The ball is spent either way; a catch joins the party where the roll landed it.
        Assert.Equal((owned, 0, caught ? 1 : 0), (kit.BallsOf(kind), kit.SetBalls.Count, kit.Caught));
        Assert.Equal(party + (caught ? 1 : 0), run.Party.Monsters.Count);
        if (!caught) return;
        var joined = run.Party.Find(run.Party.MonsterAt(roll.LandsAt!)!.Value)!;
        Assert.Equal(species, joined.SpeciesId);
        Assert.Same(joined, run.Party.Monsters[^1]);

        // The catch, kept in the deposit, counts in the capture achievements.
        var deposit = new Deposit(capture.Caught.CountBy(id => id).ToDictionary(), Mythicals);
        var progress = new AchievementProgress();
        progress.Apply(CaptureAchievements.FromCatches(capture, before)
            .Concat(CaptureAchievements.FromDeposit(deposit, GameData.Catalog)), GameData.Achievements);
        Assert.Equal((1, 1, 1), (progress.Value(AchievementCounters.Catches), progress.Value("species-caught"),
            progress.Value(AchievementCounters.CaughtType(GameData.Catalog.ById(species).Type1))));
        Assert.Equal(0, progress.Value(AchievementCounters.LuckyThrows));
    }

    [Fact]
    public void A_refused_tie_changes_nothing()
    {
        var run = RunTests.NewRun(1, StrongLead);
        var kit = (CaptureExtension)run.Extension;
        Assert.True(run.ChooseStarter(run.Starters[0]).Ok);
        Assert.Equal(CaptureRules.StarterBalls, kit.BallsOf(BallKind.Poke));
        RunTests.Refused(run, () => kit.SetBall(0), RoguelikeRun.WrongPhaseReason);
        Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
        RunTests.Refused(run, () => kit.SetBall(0), CaptureExtension.FirstBattleReason);
        Fight(run);
        Assert.True(run.Travel(run.ReachableNodes().First(n => n.Kind == NodeKind.Wild).Id).Ok);

        RunTests.Refused(run, () => kit.SetBall(0, BallKind.Ultra), CaptureExtension.NotOwnedReason(BallKind.Ultra));
        RunTests.Refused(run, () => kit.SetBall(run.Enemy.Count), CaptureExtension.NoSuchEnemyReason);
        RunTests.Refused(run, () => kit.UnsetBall(1), CaptureExtension.NoBallHereReason);
        for (var i = 0; i < CaptureRules.MaxBallsPerEnemy; i++) Assert.True(kit.SetBall(0).Ok);
        kit.GrantBalls(1);
        RunTests.Refused(run, () => kit.SetBall(0), CaptureExtension.StackFullReason);
        Assert.True(run.TryStartBattle(out _) is not null);
        RunTests.Refused(run, () => kit.SetBall(1), RoguelikeRun.WrongPhaseReason);
    }

    [Fact]
    public void A_run_started_from_the_deposit_leads_with_the_chosen_monster()
    {
        // Ten catches unlock a species, three a Mythical.
        var deposit = new Deposit(new Dictionary<int, int> { [133] = 10, [150] = 3, [131] = 9, [151] = 2 }, Mythicals);
        Assert.Equal([133, 150], deposit.Counts.Keys.Where(deposit.Unlocked));
        Assert.Equal((9, 0), (deposit.Caught(131), deposit.Caught(10)));

        var run = RunTests.NewRun(1, RunStart.None with { LeadLevel = 5 });
        var kit = (CaptureExtension)run.Extension;
        Assert.True(kit.BringFromDeposit(2, 150, shiny: true).Ok);
        RunTests.Refused(run, kit.StartFromDeposit, CaptureExtension.DepositTooSmallReason);
        Assert.True(kit.BringFromDeposit(4, 133, level: 3).Ok);
        Assert.True(kit.StartFromDeposit().Ok);

        Assert.Equal((RunPhase.OnMap, 150), (run.Phase, run.StarterId));
        var lead = run.Party.Find(run.Party.MonsterAt(new BoardLocation(RoguelikeRun.StarterCell))!.Value)!;
        var benched = run.Party.Find(run.Party.MonsterAt(new BenchLocation(4))!.Value)!;
        Assert.Equal((150, 5, true), (lead.SpeciesId, lead.Level, lead.Shiny));
        Assert.Equal((133, 3), (benched.SpeciesId, benched.Level));
        Assert.Equal(2, run.Party.Monsters.Count);
        Assert.Equal(CaptureRules.StarterBalls, kit.Balls);
        RunTests.Refused(run, () => kit.BringFromDeposit(0, 133), RoguelikeRun.WrongPhaseReason);
    }

    /// <summary>
    /// The one-ball chance on the first enemy, a level-1 Caterpie (400 permille) at act 1, as its node and flags
    /// change: a boss is quartered, a giant cut to a third, a lure halves what is left, a shiny keeps an eighth
    /// and skips size and lure.
    /// </summary>
    [Theory]
    [InlineData(NodeKind.Wild, GiantSize.None, false, false, 400)]
    [InlineData(NodeKind.Boss, GiantSize.Big, false, false, 100)]
    [InlineData(NodeKind.Wild, GiantSize.Huge, false, false, 133)]
    [InlineData(NodeKind.Wild, GiantSize.None, true, false, 200)]
    [InlineData(NodeKind.Wild, GiantSize.Big, true, false, 66)]
    [InlineData(NodeKind.Wild, GiantSize.Big, true, true, 50)]
    public void An_enemys_chance_follows_its_node_size_lure_and_shine(NodeKind kind, GiantSize giant, bool lured,
        bool shiny, int permille)
    {
        var run = RunTests.NewRun();
        Assert.True(run.ChooseStarter(run.Starters[0]).Ok);
        Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
        var encounter = run.Encounter!;
        Assert.Equal((10, 1), (encounter.Units[0].SpeciesId, encounter.ShownLevel));
        run.Encounter = encounter with
        {
            Kind = kind,
            Units = [encounter.Units[0] with { Giant = giant, Lured = lured, Shiny = shiny }, .. encounter.Units.Skip(1)],
        };
        var kit = (CaptureExtension)run.Extension;
        Assert.Equal(permille, kit.ChanceFor(0, BallKind.Poke));
        Assert.Equal(CaptureRules.StackChancePermille(permille, [BallKind.Great]), kit.ChanceFor(0, BallKind.Great));
    }

    [Theory]
    // Tier bands, each stage halving, the level scale and the 1% floor; Mythicals (tier 7) are the rarest.
    [InlineData(1, 0, 1, 400)]
    [InlineData(4, 0, 1, 240)]
    [InlineData(6, 1, 1, 60)]
    [InlineData(7, 0, 1, 23)]
    [InlineData(1, 0, 23, 200)]
    [InlineData(7, 0, 30, 10)]
    public void A_base_chance_follows_tier_stage_and_level(int tier, int stage, int level, int permille) =>
        Assert.Equal(permille, CaptureRules.PokeChancePermille(tier, stage, level));

    [Theory]
    // Each ball counts its worth in Poké Balls: Great 1.5, Ultra 2.5, Premier 7.5 (three Ultras); a stack adds up.
    [InlineData(400, new[] { BallKind.Poke }, 400)]
    [InlineData(400, new[] { BallKind.Great }, 535)]
    [InlineData(400, new[] { BallKind.Ultra }, 721)]
    [InlineData(400, new[] { BallKind.Premier }, 978)]
    [InlineData(400, new[] { BallKind.Poke, BallKind.Poke }, 640)]
    public void A_stack_counts_each_ball_by_its_worth(int poke, BallKind[] stack, int permille) =>
        Assert.Equal(permille, CaptureRules.StackChancePermille(poke, stack));

    [Theory]
    // A giant's divisor falls from 3 (to act 10) to 2 (act 30 on); a boss is quartered whatever its size;
    // nothing drops below 1 permille.
    [InlineData(400, false, GiantSize.Big, 10, 133)]
    [InlineData(400, false, GiantSize.Big, 20, 160)]
    [InlineData(400, false, GiantSize.Huge, 40, 200)]
    [InlineData(3, true, GiantSize.None, 1, 1)]
    public void A_size_or_boss_cuts_the_chance(int permille, bool boss, GiantSize giant, int act, int sized) =>
        Assert.Equal(sized, CaptureRules.SizedPokeChancePermille(permille, boss, giant, act));

    [Theory]
    // A caught boss comes out Big, save Ditto (132); any other catch keeps its size.
    [InlineData(true, 150, GiantSize.None, GiantSize.Big)]
    [InlineData(true, 132, GiantSize.Huge, GiantSize.None)]
    [InlineData(false, 10, GiantSize.Huge, GiantSize.Huge)]
    public void A_caught_boss_comes_out_big(bool boss, int species, GiantSize giant, GiantSize caught) =>
        Assert.Equal(caught, CaptureRules.CaughtSize(boss, species, giant));

    [Theory]
    // A lucky throw is a Mythical or a giant caught with Poké Balls alone; a better ball or a plain catch is none.
    [InlineData(150, GiantSize.None, BallKind.Poke, 1, 0)]
    [InlineData(10, GiantSize.Big, BallKind.Poke, 1, 1)]
    [InlineData(150, GiantSize.None, BallKind.Great, 0, 0)]
    [InlineData(10, GiantSize.None, BallKind.Poke, 0, 0)]
    public void A_lucky_throw_is_a_rare_catch_with_poke_balls(int species, GiantSize giant, BallKind kind, int lucky, int giants)
    {
        var before = new BattleContext(NodeKind.Wild, 1, [new EncounterUnit(species, 0, 4, giant)], Mythicals);
        var report = new CaptureReport([species], [], [new CaptureRoll(0, species, default, 0, true, Kind: kind)]);
        var progress = new AchievementProgress();
        progress.Apply(CaptureAchievements.FromCatches(report, before), []);
        Assert.Equal((lucky, giants, Mythicals.Contains(species) ? 1 : 0), (progress.Value(AchievementCounters.LuckyThrows),
            progress.Value(AchievementCounters.GiantsCaught), progress.Value(AchievementCounters.MythicalsCaught)));
    }
}
