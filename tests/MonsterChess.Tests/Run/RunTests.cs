using MonsterChess.Content;
using MonsterChess.Meta;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Saves;
using MonsterChess.Meta.Upgrades;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Run;

/// <summary>A run played through its own API on the shipped data.</summary>
public class RunTests
{
    internal static RoguelikeRun NewRun(ulong seed = 1, RunStart? start = null) =>
        new(seed, GameData.Catalog, Tms.Library, GameData.Run, GameData.Amulets, GameData.Events, null, start, GameData.Squads);

    /// <summary>A run in placement at its first node, with its starter on the board.</summary>
    internal static (RoguelikeRun Run, int Starter) Placed(ulong seed = 1)
    {
        var run = NewRun(seed);
        Assert.True(run.ChooseStarter(run.Starters[0]).Ok);
        Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
        return (run, run.Party.Monsters[0].Id);
    }

    /// <summary>An intent refused with its reason leaves the run's whole state as it was.</summary>
    internal static void Refused(RoguelikeRun run, Func<IntentResult> intent, string reason)
    {
        var before = RunDigest.Of(run);
        var entries = run.Journal.Entries.Count;
        var result = intent();
        Assert.False(result.Ok);
        Assert.Equal(reason, result.Reason);
        Assert.Equal(before, RunDigest.Of(run));
        Assert.Equal(entries, run.Journal.Entries.Count);
    }

    /// <summary>
    /// Starts the battle at the current node, fights it in the simulator and resolves it, checking
    /// what the resolve pays and costs against the rules.
    /// </summary>
    private static BattleReport Fight(RoguelikeRun run)
    {
        var node = run.CurrentNode!;
        var (hp, gold, depth, act) = (run.Hp, run.Party.Gold, run.Depth, run.Act);
        var fighters = run.Party.Board.Values.ToArray();

        var prepared = run.TryStartBattle(out var started);
        Assert.True(started.Ok, started.Reason);
        Assert.Equal(RunPhase.Battle, run.Phase);
        Assert.Equal(fighters.Length, prepared!.Setup.TeamA.Count);
        Assert.Equal(run.Encounter!.Units.Count, prepared.Setup.TeamB.Count);
        var report = run.ResolveBattle(BattleSimulator.Run(prepared.Setup));
        var won = report.Outcome == BattleOutcome.Win;

        // Gold: the node's winnings or the 2-gold consolation (none at a Mimic), plus interest on the
        // purse before it.
        var mimic = node.Kind == NodeKind.Mimic;
        Assert.Equal(RunRules.Interest(gold, run.InterestCapBonus), report.Interest);
        Assert.Equal((won ? RunRules.WinGold(node.Kind, act) : mimic ? 0 : 2) + report.Interest, report.GoldGained);
        Assert.Equal(gold + report.GoldGained - report.CoachGold - report.MimicLoss, run.Party.Gold);
        // HP: a win costs none, a loss some; a draw only at a boss.
        Assert.Equal(report.Outcome == BattleOutcome.Loss || report.Outcome == BattleOutcome.Draw && node.Kind == NodeKind.Boss,
            report.HpLost > 0);
        Assert.Equal(Math.Max(0, hp - report.HpLost), run.Hp);
        // XP: every fighter earns the battle's share, the winners' bonus on a win.
        var progression = run.Party.Progression;
        var xp = won ? progression.XpPerBattle + (node.Kind is NodeKind.Elite or NodeKind.Mimic ? progression.EliteXpWinBonus : progression.XpWinBonus)
            : progression.XpPerBattle;
        Assert.All(fighters, id => Assert.Equal(xp, report.XpGains[id]));
        // The run stays at the node; where it goes next follows from the outcome.
        Assert.Same(node, run.CurrentNode);
        Assert.Equal(depth, run.Depth);
        var phase = run.Hp == 0 ? RunPhase.Lost
            : node.Kind != NodeKind.Boss ? RunPhase.OnMap
            : won ? RunPhase.Picking : RunPhase.Placement;
        Assert.Equal(phase, run.Phase);
        return report;
    }

    /// <summary>Enemies left standing make a loss, which costs life; a fight nobody survives is a draw, free off a boss.</summary>
    [Theory]
    [InlineData(true, BattleOutcome.Loss)]
    [InlineData(false, BattleOutcome.Draw)]
    public void ALossLeavesEnemiesStandingADrawLeavesNobody(bool enemiesStand, BattleOutcome outcome)
    {
        var (run, _) = Placed();
        var setup = run.TryStartBattle(out _)!.Setup;
        var survivors = enemiesStand ? Enumerable.Range(setup.TeamA.Count, setup.TeamB.Count).ToArray() : [];
        var report = run.ResolveBattle(new BattleResult(Team.B, 1, survivors, []));
        Assert.Equal((outcome, enemiesStand), (report.Outcome, report.HpLost > 0));
    }

    [Fact]
    public void PlaysARunFromItsStarterToItsLastBattle()
    {
        var run = NewRun(start: RunStart.None with { LeadLevel = 3 });
        Refused(run, () => run.Travel(run.ReachableNodes()[0].Id), RoguelikeRun.WrongPhaseReason);

        Assert.True(run.ChooseStarter(run.Starters[0]).Ok);
        Assert.Equal(RunPhase.OnMap, run.Phase);
        var starter = Assert.Single(run.Party.Monsters);
        Assert.Equal((run.Starters[0], 3), (starter.SpeciesId, starter.Level));
        Refused(run, () => run.ChooseStarter(run.Starters[0]), RoguelikeRun.WrongPhaseReason);
        Refused(run, () => run.Travel(run.Map.Nodes[^1].Id), RoguelikeRun.UnreachableReason);
        Refused(run, () => { run.TryStartBattle(out var why); return why; }, RoguelikeRun.WrongPhaseReason);
        Refused(run, () => run.Pick(0), RoguelikeRun.WrongPhaseReason);

        // The shop sells a ball for its price.
        var kit = (CaptureExtension)run.Extension;
        var slot = run.Shop.Slots.ToList().FindIndex(s => s.Offer is PokeballOffer);
        var (gold, balls, price) = (run.Party.Gold, kit.Balls, run.Shop.Slots[slot].Price);
        Assert.True(run.BuyItem(slot, out var bought).Ok);
        Assert.IsType<PokeballItem>(bought);
        Assert.Equal((gold - price, balls + 1), (run.Party.Gold, kit.Balls));
        Assert.True(run.Shop.Slots[slot].Sold);
        Refused(run, () => run.BuyItem(slot, out _), Shop.SoldReason);

        // Travel to a reachable node sets up its battle.
        var node = run.ReachableNodes()[0];
        Assert.True(run.Travel(node.Id).Ok);
        Assert.Equal((RunPhase.Placement, node, 1), (run.Phase, run.CurrentNode, run.Depth));
        Assert.Equal([node.Id], run.Visited);
        Assert.Equal(run.Encounter!.Units.Count, run.Enemy.Count);
        Refused(run, () => run.Travel(node.Next[0]), RoguelikeRun.WrongPhaseReason);

        // The opener is won; a win restocks the shop.
        Assert.Equal(BattleOutcome.Win, Fight(run).Outcome);
        Assert.DoesNotContain(run.Shop.Slots, s => s.Sold);

        // Onward, node after node, until a battle is lost and the run with it.
        var outcomes = new List<BattleOutcome>();
        while (run.Phase != RunPhase.Lost && outcomes.Count < 30)
        {
            if (run.Phase == RunPhase.Picking) Assert.True(run.Pick(0).Ok);
            if (run.Phase == RunPhase.OnMap) Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
            outcomes.Add(Fight(run).Outcome);
        }
        Assert.Contains(BattleOutcome.Loss, outcomes);
        Assert.Equal((RunPhase.Lost, 0), (run.Phase, run.Hp));
        Refused(run, () => run.Travel(run.ReachableNodes()[0].Id), RoguelikeRun.WrongPhaseReason);
    }
}
