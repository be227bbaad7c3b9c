using MonsterChess.Content;
using MonsterChess.Meta.Bots;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Modes.Capture;

namespace MonsterChess.Meta.Modes.Capture;

/// <summary>Bot policy for capture-mode runs.</summary>
public sealed class CaptureBot : IRunBot
{
    /// <summary>Below this much HP, counting two per potion, a potion is worth buying.</summary>
    private const int HurtHp = 10;
    /// <summary>Gold needed in hand before a reroll is tried.</summary>
    private const int RerollGold = 4;

    private readonly IReadOnlyDictionary<string, AmuletSpec> amulets;

    /// <summary>The bot's stack target: stop at 600 per mille.</summary>
    private const int StackTargetPermille = 600;

    /// <summary>A bot using the player amulet pool by stable id.</summary>
    public CaptureBot(IReadOnlyList<AmuletSpec> amuletPool)
        => amulets = amuletPool.ToDictionary(a => a.Id, StringComparer.Ordinal);

    /// <inheritdoc />
    public void Act(RoguelikeRun run)
    {
        switch (run.Phase)
        {
            case RunPhase.ChoosingStarter:
                BotIntent.Require(run.ChooseStarter(run.Starters[0]), "choose starter");
                break;
            case RunPhase.OnMap:
                GoShopping(run);
                BotIntent.CollectAll(run);
                BotIntent.Require(run.Travel(SmartBot.ChooseNode(run.ReachableNodes(), run.Hp).Id), "travel");
                break;
            case RunPhase.Picking:
                BotIntent.Require(run.Pick(SmartBot.ChooseOffer(run.Party, run.Offers, amulets, run.Hp)), "pick");
                break;
            case RunPhase.Placement:
                SmartBot.UseCollector(run);
                SmartBot.UseVisitor(run);
                UseDayCare(run);
                BotIntent.CollectAll(run);
                MakeRoom(run.Party);
                GoShopping(run);
                SmartBot.Arrange(run.Party);
                BotIntent.UseBoosts(run);
                TieBalls(run);
                break;
            default:
                throw new InvalidOperationException($"CaptureBot cannot act in phase {run.Phase}.");
        }
    }

    /// <summary>Stock the catch kit, and reroll once when no ball is left for sale.</summary>
    private static void GoShopping(RoguelikeRun run)
    {
        BuyItems(run);
        var shop = run.Shop;
        // A reroll is only tried when no stones or TMs are on sale, gold reaches the reroll cost,
        // and no unsold ball slot remains.
        if (!shop.SellingStones && !shop.SellingTms
            && run.Party.Gold >= RerollGold
            && shop.Slots.All(slot => slot.Sold || slot.Offer is not PokeballOffer)
            && run.Reroll().Ok)
            BuyItems(run);
    }

    /// <summary>Buy every slot worth buying now.</summary>
    private static void BuyItems(RoguelikeRun run)
    {
        // NextBuy is re-evaluated after each purchase because gold, potions and ball stock all
        // change.
        for (var i = NextBuy(run); i >= 0; i = NextBuy(run))
            BotIntent.Require(run.BuyItem(i, out _), "buy item");
    }

    /// <summary>The next affordable slot worth buying now, or -1: a potion when hurt, then the dearest ball, then a boost.</summary>
    private static int NextBuy(RoguelikeRun run)
    {
        var slots = run.Shop.Slots;
        // Each potion counts as two HP; for example 4 HP with 2 potions gives 8, below 10, so a
        // potion is bought.
        var heal = run.Hp + 2 * run.Party.Potions < HurtHp
            ? FirstSlot(slots, run, o => o is PotionOffer)
            : -1;
        if (heal >= 0)
            return heal;
        var ball = Enumerable.Range(0, slots.Count)
            .Where(i => slots[i].Offer is PokeballOffer && !slots[i].Sold && slots[i].Price <= run.Party.Gold)
            .OrderByDescending(i => slots[i].Price)
            .ThenBy(i => i)
            .FirstOrDefault(-1);
        if (ball >= 0)
            return ball;
        var kit = (CaptureExtension)run.Extension;
        // Boosts are only bought once five balls are in the kit, so gold goes to balls first.
        return kit.Balls >= 5
            ? FirstSlot(slots, run, o => o is VitaminOffer or EtherOffer)
            : -1;
    }

    /// <summary>The first unsold slot of a kind for the gold in hand, or -1.</summary>
    private static int FirstSlot(IReadOnlyList<ShopSlot> slots, RoguelikeRun run, Func<Offer, bool> kind)
        => Enumerable.Range(0, slots.Count).FirstOrDefault(
            i => kind(slots[i].Offer) && !slots[i].Sold && slots[i].Price <= run.Party.Gold, -1);

    /// <summary>Sell down to board plus bench, then bench the spares.</summary>
    private static void MakeRoom(Party party)
    {
        var keep = party.Limits.BoardCapacity + party.Limits.BenchSlots;
        // Sells the lowest-ranked monster each pass; the ranking is recomputed because the party
        // changed.
        while (party.Monsters.Count > keep)
            BotIntent.Require(party.Sell(MonsterValue.Ranked(party)[^1].Id), "sell to make room");
        while (party.Board.Count > party.Limits.BoardCapacity)
        {
            // Keepers are the top board-capacity ranked monsters; the smallest board id outside
            // them is benched.
            var picks = MonsterValue.Ranked(party).Take(party.Limits.BoardCapacity).Select(m => m.Id).ToHashSet();
            var spare = party.Board.Values.Where(id => !picks.Contains(id)).Min();
            // Takes the first empty bench slot; this relies on the earlier sell-down leaving a
            // free slot.
            BotIntent.Require(party.MoveToBench(spare, party.Bench.ToList().IndexOf(null)), "bench a spare");
        }
    }

    /// <summary>Leave the benched bodies outside the keepers at the Day Care.</summary>
    private static void UseDayCare(RoguelikeRun run)
    {
        if (!run.DayCareHere) return;
        var party = run.Party;
        var ranked = MonsterValue.Ranked(party);
        // Keeps two extra beyond the board capacity so the bench retains the best backups.
        var keep = ranked.Take(party.Limits.BoardCapacity + 2).Select(m => m.Id).ToHashSet();
        // Walks from lowest value upward so the weakest benched monsters leave first.
        foreach (var monster in ranked.Reverse())
        {
            if (keep.Contains(monster.Id) || party.LocationOf(monster.Id) is not BenchLocation)
                continue;
            if (run.CanLeaveAtDayCare(monster.Id).Ok)
                BotIntent.Require(run.LeaveAtDayCare(monster.Id, out _), "leave at the Day Care");
        }
    }

    /// <summary>Tie one ball on each enemy, most catchable first, then stack balls up to the target chance.</summary>
    private static void TieBalls(RoguelikeRun run)
    {
        // Balls are only tied in wild and boss battles, and never in the first battle.
        if (run.CurrentNode.Kind is not (NodeKind.Wild or NodeKind.Boss) || CaptureExtension.IsFirstBattle(run))
            return;
        var kit = (CaptureExtension)run.Extension;
        // Ball the most catchable species: stage first, then tier.
        int Catchability(int enemy)
        {
            var species = run.Catalog.ById(run.Encounter.Units[enemy].SpeciesId);
            var tier = run.Party.Tiers.TryGetValue(species.Id, out var t) ? t : 1;
            // Stage outweighs tier: each stage adds 4 and each tier above 1 adds 2, so stage 2
            // tier 1 scores 8 and stage 1 tier 3 scores 8.
            return species.Stage * 4 + (tier - 1) * 2;
        }
        // Most valuable aimed ball still in the bag, or idle.
        BallKind? Aim()
        {
            // Checked in this order, so the first kind still held is the one thrown.
            BallKind[] best = { BallKind.Premier, BallKind.Ultra, BallKind.Great, BallKind.Poke };
            return Enumerable.Cast<BallKind?>(best.Where(k => kit.BallsOf(k) > 0)).FirstOrDefault();
        }
        var order = Enumerable.Range(0, run.Enemy.Count).OrderByDescending(Catchability).ThenBy(i => i).ToArray();
        foreach (var i in order)
        {
            // Enemies that already carry a ball are skipped in the first pass so every enemy gets
            // one before stacking.
            if (kit.SetBalls.Contains(i)) continue;
            // Runs out of balls means nothing more can be tied in either pass.
            if (Aim() is not { } kind) return;
            BotIntent.Require(kit.SetBall(i, kind), "tie a ball");
        }
        foreach (var i in order)
            while (kit.ChanceFor(i) < StackTargetPermille && kit.BallsOn(i).Count < CaptureRules.MaxBallsPerEnemy)
            {
                if (Aim() is not { } kind) return;
                BotIntent.Require(kit.SetBall(i, kind), "stack a ball");
            }
    }
}
