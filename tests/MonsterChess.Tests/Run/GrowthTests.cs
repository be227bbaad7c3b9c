/*
 * Checks how a placed run's party grows between battles; each test starts from RunTests.Placed and
 * recruits the monster it works on. Items are first granted into the party's stock, then spent on
 * one monster through run intents, and the checks compare the monster's stats, moves and level
 * with the stock left over. Evolution is checked against the catalog's own step for the species:
 * the level refusal first, then the stone costs, then the evolve intent.
 */
using MonsterChess.Meta;
using MonsterChess.Meta.Boosts;
using MonsterChess.Sim.Types;
using Xunit;
using static MonsterChess.Tests.Run.RunTests;

namespace MonsterChess.Tests.Run;

/// <summary>What makes a monster stronger between battles: boosts, TMs and evolution.</summary>
public class GrowthTests
{
    [Fact]
    public void BoostsAndTmsGoToTheMonsterThatTakesThem()
    {
        // The starter is ignored; the monster recruited as species 133 at level 1 receives every
        // boost.
        var (run, _) = Placed();
        Assert.True(run.Party.Recruit(133, 1, out var eevee).Ok);
        var monster = run.Party.Find(eevee)!;
        run.Party.GrantVitamin(Vitamin.Protein);
        run.Party.GrantEther(EtherKind.Max);
        run.Party.GrantRareCandy();
        run.Party.GrantTm("tm01");

        // Attack is read before the vitamin so the raise can be checked as a percentage: with
        // attack 50 and a VitaminPercent of 10, the expected value is 50 * 110 / 100 = 55, integer
        // division rounding down.
        var attack = PartyBattle.UnitSpecFor(run.Party, monster).Stats.Attack;
        Assert.True(run.UseVitamin(eevee, Vitamin.Protein).Ok);
        Assert.Equal(attack * (100 + BoostRules.VitaminPercent) / 100, PartyBattle.UnitSpecFor(run.Party, monster).Stats.Attack);
        Assert.True(run.UseEther(eevee, EtherKind.Max, 0).Ok);
        Assert.True(run.UseRareCandy(eevee).Ok);
        // The TM goes into move slot 1, which the next check expects to hold body_slam.
        Assert.True(run.LearnTm(eevee, "tm01", 1).Ok);

        Assert.Equal((1, BoostRules.Cut(EtherKind.Max), 2, "body_slam"),
            (monster.Vitamins(Vitamin.Protein), monster.CastCut(0), monster.Level, monster.Moves[1]));
        // Each granted item is spent exactly once, so every stock count falls back to zero.
        Assert.Equal((0, 0, 0, 0), (run.Party.VitaminsOf(Vitamin.Protein), run.Party.EthersOf(EtherKind.Max),
            run.Party.RareCandies, run.Party.InventoryTms.Count));
        // With the single candy gone, a second use must be refused with the none-owned reason and
        // leave the run unchanged.
        Refused(run, () => run.UseRareCandy(eevee), Party.NoneOwnedReason(BoostRules.RareCandyName));
    }

    /// <summary>A move learned by forgetting another reports both; a move left waiting closes the report.</summary>
    [Fact]
    public void DraftNewsNamesEveryLearnedAndForgottenMove()
    {
        var (run, caterpie) = Placed();
        Assert.True(run.Party.Recruit(12, 1, out var butterfree).Ok);
        Assert.Equal(["Butterfree learned Gust", "Butterfree forgot Tackle to make room.", "Caterpie has a move to learn"],
            LearnText.News([new DraftNews(butterfree, "gust", "tackle", 1), new DraftNews(caterpie, "protect", null)], run.Party));
    }

    /// <summary>A level-only step, a step paid in both of the form's types, and a branch the stone picks.</summary>
    [Theory]
    [InlineData(10, new ElementType[0], 11)]
    [InlineData(11, new[] { ElementType.Bug, ElementType.Flying }, 12)]
    [InlineData(133, new[] { ElementType.Fire }, 136)]
    public void EvolvesAtItsLevelPayingItsStones(int species, ElementType[] stones, int target)
    {
        var (run, _) = Placed();
        var step = run.Party.Catalog.ById(species).Evolutions.Single(e => e.TargetId == target);
        // Recruiting one level short lets the level refusal be seen first; awarding the XP for the
        // next level must then return 1 and lift the monster onto the step's level.
        Assert.True(run.Party.Recruit(species, step.RequiresLevel - 1, out var id).Ok);
        Assert.Equal($"{run.Party.Catalog.ById(species).Name} must reach level {step.RequiresLevel} to evolve.",
            run.Party.CanEvolve(id, target).Reason);
        Assert.Equal(1, run.Party.AwardXp(id, run.Party.Progression.XpToNext(step.RequiresLevel - 1)));

        // Stones are granted in exactly the amounts the step asks, so after evolving every paid
        // type should read zero.
        foreach (var (type, cost) in step.StoneCosts(step.StoneCount)) run.Party.GrantStones(type, cost);
        Assert.Equal(stones, step.StoneCosts(step.StoneCount).Select(c => c.Type).ToArray());
        // The last stone type must resolve to this very step, so the stone picks the branch.
        if (stones.Length > 0) Assert.Equal(step, run.Party.EvolutionByStone(id, stones[^1]));
        Assert.True(run.Party.Evolve(id, target).Ok);
        Assert.Equal(target, run.Party.Find(id)!.SpeciesId);
        Assert.All(stones, type => Assert.Equal(0, run.Party.StonesOf(type)));
    }
}
