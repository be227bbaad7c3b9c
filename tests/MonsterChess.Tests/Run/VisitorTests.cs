/*
 * Tests the visitors a placed run can meet at a node, each summoned with a Dev call rather than
 * waiting for it to appear. Each test grants the gold, stones, TMs or monsters the visitor needs,
 * checks refusals through RunTests.Refused, which also asserts the run is left unchanged, then
 * serves the visitor once and checks what moved and that it has left. One test builds an
 * OfferBuilder over hand-made catalogs to reach reward pools that are empty.
 */
using MonsterChess.Content;
using MonsterChess.Meta;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using Xunit;
using static MonsterChess.Tests.Run.RunTests;

namespace MonsterChess.Tests.Run;

/// <summary>The visitors met at a node, each summoned and served through the run.</summary>
public class VisitorTests
{
    [Fact]
    public void StoneAndTmSellersSellFromTheirStallsAndLeave()
    {
        // The stone shop is refused before any seller is summoned.
        var (run, _) = Placed();
        Refused(run, run.OpenStoneShop, RoguelikeRun.NoSellerReason);
        run.Party.GrantGold(100);
        // Each seller's stall must hand back these same shop slots once its one purchase is done.
        var floor = run.Shop.Slots.ToArray();

        run.DevSummonSeller();
        Assert.True(run.OpenStoneShop().Ok);
        var stone = Assert.IsType<StoneOffer>(run.Shop.Slots[0].Offer);
        var (gold, price) = (run.Party.Gold, run.Shop.Slots[0].Price);
        Assert.True(run.BuyStone(0, out var type).Ok);
        Assert.Equal((stone.Type, gold - price, 1), (type, run.Party.Gold, run.Party.StonesOf(type)));
        // One purchase sends the seller away and closes the stone stall.
        Assert.False(run.SellerHere || run.Shop.SellingStones);
        Assert.Equal(floor, run.Shop.Slots);

        run.DevSummonTmSeller();
        Assert.True(run.OpenTmShop().Ok);
        var tm = Assert.IsType<TmOffer>(run.Shop.Slots[0].Offer);
        (gold, price) = (run.Party.Gold, run.Shop.Slots[0].Price);
        Assert.True(run.BuyTm(0, out var bought).Ok);
        Assert.Equal((tm.TmId, gold - price), (bought, run.Party.Gold));
        Assert.Equal([tm.TmId], run.Party.InventoryTms);
        Assert.False(run.TmSellerHere || run.Shop.SellingTms);
        Assert.Equal(floor, run.Shop.Slots);
    }

    [Fact]
    public void TraderSwapsAStoneForOneOfAnotherType()
    {
        var (run, _) = Placed();
        run.DevSummonTrader();
        // Trading needs a stone of the given type; after one Bug stone is granted, the swap spends
        // it for one of a different type and the trader leaves.
        Refused(run, () => run.TradeStone(ElementType.Bug, out _), "You have no stone of that type.");
        run.Party.GrantStones(ElementType.Bug, 1);
        Assert.True(run.TradeStone(ElementType.Bug, out var got).Ok);
        Assert.NotEqual(ElementType.Bug, got);
        Assert.Equal((0, 1), (run.Party.StonesOf(ElementType.Bug), run.Party.StonesOf(got)));
        Assert.False(run.TraderHere);
    }

    [Fact]
    public void TutorTeachesAnOfferedMoveForItsPrice()
    {
        var (run, _) = Placed();
        Assert.True(run.Party.Recruit(12, 5, out var butterfree).Ok);
        run.Party.GrantGold(100);
        run.DevSummonTutor();
        // Every offered move must be learnable by species 12 and not already known by this
        // monster.
        Assert.True(run.TutorOffers(butterfree, out var offers).Ok);
        var monster = run.Party.Find(butterfree)!;
        Assert.All(offers, id => Assert.True(run.Party.Catalog.CanLearn(12, id) && !monster.Moves.Knows(id)));
        // Teaching tackle, which species 12 cannot learn here, must be refused with
        // CantLearnReason.
        Refused(run, () => run.TutorTeach(butterfree, "tackle", 1), Party.CantLearnReason("Butterfree", "Tackle"));

        var gold = run.Party.Gold;
        Assert.True(run.TutorTeach(butterfree, offers[0], 1).Ok);
        Assert.Equal(offers[0], monster.Moves[1]);
        // The gold taken is the tutor's price for that move.
        Assert.Equal(gold - run.TutorPrice(offers[0]), run.Party.Gold);
        Assert.False(run.TutorHere);
    }

    [Fact]
    public void CollectorTradesTheWantedLineOnTheNextAct()
    {
        var (run, _) = Placed();
        run.DevSummonCollector();
        var deal = run.CollectorOffer!;
        Assert.True(run.AcceptCollector().Ok);
        // Accepting opens the deal, due on the act after the current one.
        Assert.Equal((deal, run.Act + 1), (run.CollectorDealOpen, deal.TradeAct));
        Assert.True(run.Party.Recruit(deal.WantedSpecies, 3, out var wanted).Ok);
        // Until that act the collector is away, so trading is refused even with the wanted species
        // in the party.
        Refused(run, () => run.TradeWithCollector(wanted, out _), RoguelikeRun.NoCollectorReason);

        // DevJumpToAct skips to the trade act; travelling to the first reachable node there must
        // bring the collector.
        run.DevJumpToAct(deal.TradeAct);
        Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
        Assert.True(run.CollectorTrading);
        Assert.True(run.TradeWithCollector(wanted, out var reward).Ok);
        Assert.Null(run.Party.Find(wanted));
        Assert.Equal(deal.RewardSpecies, run.Party.Find(reward)!.SpeciesId);
        Assert.Null(run.CollectorDealOpen);
    }

    /// <summary>A reward whose own pool is empty is drawn from the wider one: the collector's from the
    /// tiers below, a stone for a species with no stone typing from the typings in play.</summary>
    [Fact]
    public void RewardsWithAnEmptyPoolDrawFromTheWiderOne()
    {
        // Tier lists hold 133 first, three empty tiers, then 10 at tier 5; the collector's reward
        // for species 10 must fall back to 133, the only species in the tiers below.
        var tierFive = new RunCatalog([10], GameData.Run.Pool, [[133], [], [], [], [10]], new Dictionary<int, int> { [10] = 5, [133] = 1 });
        Assert.Equal(133, new OfferBuilder(GameData.Catalog, Tms.Library, tierFive)
            .CollectorReward(10, 1, new DeterministicRandom(1), out _));

        // Species 900 is added only to the species catalog, not the run catalog; over 20 seeds its
        // stone type must always be one of InPlayStoneTypes.
        var plain = new Species(900, "plain", "Plain", ElementType.Steel, null, 0, Archetype.Defending, 50, 50, 50, 50, 50, 50);
        var offers = new OfferBuilder(new SpeciesCatalog([.. GameData.Catalog.All, plain], GameData.Catalog.Spells.Values,
            new Dictionary<int, IReadOnlyList<string>>(), new Dictionary<int, IReadOnlyList<string>>()), Tms.Library, GameData.Run);
        for (ulong seed = 1; seed <= 20; seed++)
            Assert.Contains(offers.StoneTypeFor(900, new DeterministicRandom(seed)), offers.InPlayStoneTypes);
    }

    [Fact]
    public void NaturalistPaysBpForStonesAndTms()
    {
        var (run, _) = Placed();
        run.DevSummonNaturalist();
        // With no stones and no TMs the 3-BP deal is refused for being short.
        Refused(run, () => run.TakeNaturalistDeal(3, out _), RoguelikeRun.NaturalistShortReason(5, 5));
        run.Party.GrantStones(ElementType.Bug, 5);
        for (var i = 0; i < 5; i++) run.Party.GrantTm("tm01");
        // Deal 0 is refused with NothingNewReason even with the goods in hand, so that refusal is
        // separate from the shortage.
        Refused(run, () => run.TakeNaturalistDeal(0, out _), RoguelikeRun.NothingNewReason);

        Assert.True(run.TakeNaturalistDeal(3, out var report).Ok);
        // The deal earns 3 BP and uses up all 5 Bug stones and all 5 TMs.
        Assert.Equal((3, 0, 0), (run.BpEarned, run.Party.StonesOf(ElementType.Bug), run.Party.InventoryTms.Count));
        Assert.Contains(new NaturalistPaid(3), report!.Effects);
        Assert.False(run.NaturalistHere);
    }

    [Fact]
    public void RancherTakesTheHerdAndTrainsTheOneKept()
    {
        var (run, starter) = Placed();
        run.Party.GrantGold(500);
        run.DevSummonRancher();
        Assert.True(run.Party.Recruit(10, 1, out _).Ok);
        // One extra species-10 monster is not yet a herd; a second one makes the herd the rancher
        // takes.
        Refused(run, () => run.Ranch(starter), RoguelikeRun.NoHerdReason);
        Assert.True(run.Party.Recruit(10, 1, out _).Ok);

        var (gold, price) = (run.Party.Gold, run.RancherGold(starter));
        // The price is 150 plus the act's per-sacrifice gold for each of the two monsters given
        // up.
        Assert.Equal(150 + 2 * RunRules.RancherGoldPerSacrifice(run.Act), price);
        Assert.True(run.Ranch(starter).Ok);
        Assert.Equal(starter, Assert.Single(run.Party.Monsters).Id);
        // Only the starter remains, trained to a HerdPermille of 80, and the price is paid.
        Assert.Equal((80, gold - price), (run.Party.Find(starter)!.HerdPermille, run.Party.Gold));
    }

    [Fact]
    public void DayCareTakesAMonsterAndTeachesItsTypeMates()
    {
        var (run, starter) = Placed();
        Assert.True(run.Party.Recruit(133, 1, out var eevee).Ok);
        Assert.True(run.Party.Recruit(10, 1, out var mate).Ok);
        run.DevSummonDayCare();
        // The monster recruited as 133 is refused for having no type-mate, while species 10 is
        // accepted next, with the starter the one expected to gain.
        Refused(run, () => run.LeaveAtDayCare(eevee, out _), RoguelikeRun.NoTypeMateReason);

        // Total XP is the XP to reach the current level plus the XP into it, so the check holds
        // even if the day-care XP crosses a level.
        var xp = run.Party.Progression.XpToReach(run.Party.Find(starter)!.Level) + run.Party.Find(starter)!.Xp;
        Assert.True(run.LeaveAtDayCare(mate, out _).Ok);
        Assert.Null(run.Party.Find(mate));
        var after = run.Party.Find(starter)!;
        Assert.Equal(xp + run.Party.Progression.DayCareXp, run.Party.Progression.XpToReach(after.Level) + after.Xp);
    }

    [Fact]
    public void BenchSellerSellsSlotsUpToTwelve()
    {
        var (run, _) = Placed();
        // Enough gold for exactly two slots.
        run.Party.GrantGold(2 * run.Party.Progression.BenchSlotPrice);
        var gold = run.Party.Gold;
        run.DevSummonBenchSeller();
        // Four slots are for sale, and after buying two the bench holds 10, so it started at 8 and
        // the seller stops at 12.
        Assert.Equal(4, run.BenchSlotsForSale);
        Assert.True(run.BuyBenchSlots(2).Ok);
        Assert.Equal((10, gold - 2 * run.Party.Progression.BenchSlotPrice), (run.Party.Limits.BenchSlots, run.Party.Gold));
        Assert.False(run.BenchSellerHere);
    }

    /// <summary>
    /// Each accept kind served once; the report's effects account for every change to gold, HP,
    /// stones, TMs, balls and the party.
    /// </summary>
    [Theory]
    [InlineData("lost_pokemon")]
    [InlineData("egg_gift")]
    [InlineData("wandering_trader")]
    [InlineData("sparring_trainer")]
    [InlineData("healer")]
    [InlineData("ball_crafter")]
    public void EventVisitorsTakeWhatTheyAskAndReportWhatTheyGave(string eventId)
    {
        var (run, starter) = Placed();
        run.Party.GrantGold(50);
        run.Party.GrantStones(ElementType.Bug, 30);
        for (var i = 0; i < 5; i++) run.Party.GrantTm("tm01");
        // HP is lowered by 10 so a healing effect has room to show.
        run.DevGrantHp(-10);
        run.DevSummonVisitor(eventId);
        var kit = (CaptureExtension)run.Extension;
        // Sums stones over every element type, so a gain or spend of any type counts.
        int Stones() => Enum.GetValues<ElementType>().Sum(run.Party.StonesOf);
        var (gold, hp, stones, tms, balls, monsters) =
            (run.Party.Gold, run.Hp, Stones(), run.Party.InventoryTms.Count, kit.Balls, run.Party.Monsters.Count);

        EventReport? report = null;
        // Serves the visitor through the intent matching what it accepts: Stones puts all 30 Bug
        // stones in slot 0 before paying, and if that fails the default result fails the next
        // check; anything else takes the deal.
        var done = run.Visitor!.Accepts switch
        {
            EventAccepts.Nothing => run.TakeVisitor(new BenchLocation(0), out report),
            EventAccepts.Gold => run.GiveGold(out report),
            EventAccepts.Monster => run.GiveMonster(starter, out report),
            EventAccepts.Stones => run.PutStones(0, ElementType.Bug, 30).Ok ? run.PayStoneSlots(out report) : default,
            _ => run.TakeDeal(out report),
        };
        Assert.True(done.Ok, done.Reason);
        Assert.Null(run.Visitor);
        Assert.Equal(eventId, report!.EventId);
        var effects = report.Effects;
        var gained = effects.OfType<ItemGained>().Select(e => e.Item).ToArray();
        Assert.Equal(gold + effects.OfType<GoldChanged>().Sum(e => e.Amount), run.Party.Gold);
        Assert.Equal(hp + effects.OfType<HpChanged>().Sum(e => e.Amount), run.Hp);
        // Each balance check adds the reported changes to the starting value and compares with the
        // value now, so an unreported change to any resource fails.
        Assert.Equal(stones - effects.OfType<StonesSpent>().Sum(e => e.Count) + gained.OfType<StoneItem>().Count(), Stones());
        Assert.Equal(tms - effects.OfType<TmTaken>().Count() + gained.OfType<TmItem>().Count(), run.Party.InventoryTms.Count);
        Assert.Equal(balls + gained.OfType<PokeballItem>().Count(), kit.Balls);
        Assert.Equal(monsters + effects.OfType<Recruited>().Count(), run.Party.Monsters.Count);
        // A visitor that changed nothing would pass every balance, so at least one effect is
        // required.
        Assert.NotEmpty(effects);
    }
}
