/*
 * Builds one text line from a run's observable state so that two runs can be compared by string
 * equality. The public entry point appends '|'-terminated sections in a fixed order, some only
 * when their data is present or nonzero. Private helpers format monster boosts, offers, collector
 * deals and board items, and Num pins every integer to the invariant culture.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using MonsterChess.Meta;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Saves;

/// <summary>
/// An order-stable digest of a run's observable state: two runs in the same state digest alike.
/// </summary>
public static class RunDigest
{
    /// <summary>Monsters are listed by id, other lists keep their order; numbers are formatted
    /// with the invariant culture.</summary>
    public static string Of(RoguelikeRun run)
    {
        StringBuilder bld = new();
        // Add formats this through FormattableString with the invariant culture, so integers come
        // out without locale-specific digits or separators.
        Add(bld, $"{run.Mode.Id}|{run.Phase}|hp {run.Hp}|act {run.Act}|depth {run.Depth}|at {run.CurrentNode?.Id}|");
        Add(bld, $"visited {string.Join(",", run.Visited.Select(Num))}|");
        Add(bld, $"here coach {run.CoachHere} seller {run.SellerHere} tms {run.TmSellerHere} trader {run.TraderHere} visitor {run.Visitor?.Id} tutor {run.TutorHere}|");
        if (run.LureDepth is { } lureDepth) Add(bld, $"lure {Num(lureDepth)}|");
        if (run.CollectorHere || run.CollectorOffer is not null || run.CollectorDealOpen is not null)
            Add(bld, $"collector {run.CollectorHere} offer {Show(run.CollectorOffer)} deal {Show(run.CollectorDealOpen)}|");
        Party p = run.Party;
        Add(bld, $"gold {p.Gold}|potions {p.Potions}|tms {string.Join(",", p.InventoryTms)}|");
        // The stones section is always written, even when empty, and lists only types with a
        // positive count in enum order, so three stones of one type read as that type name
        // followed by x3.
        Add(bld, $"stones {string.Join(",", Enum.GetValues<ElementType>()
            .Where(t => p.StonesOf(t) > 0)
            .Select(t => $"{t}x{Num(p.StonesOf(t))}"))}|");
        // Unlike stones, vitamins and ethers drop their whole section when nothing is held.
        string vitamins = string.Join(",", Enum.GetValues<Vitamin>().Where(v => p.VitaminsOf(v) > 0)
            .Select(v => $"{v}x{Num(p.VitaminsOf(v))}"));
        if (vitamins.Length > 0) Add(bld, $"vitamins {vitamins}|");
        string ethers = string.Join(",", Enum.GetValues<EtherKind>().Where(e => p.EthersOf(e) > 0)
            .Select(e => $"{e}x{Num(p.EthersOf(e))}"));
        if (ethers.Length > 0) Add(bld, $"ethers {ethers}|");
        if (p.RareCandies > 0) Add(bld, $"rareCandies {Num(p.RareCandies)}|");
        // Ordering by id makes the digest independent of the party's internal list order.
        foreach (OwnedMonster mon in p.Monsters.OrderBy(m => m.Id))
        {
            string boosts = MonsterBoosts(mon);
            Add(bld, $"m{mon.Id}:{mon.SpeciesId} L{mon.Level} xp{mon.Xp} [{mon.Moves}] avail {string.Join(",", mon.Available)} new {mon.HasNewMoves} @{JournalArgs.Encode(p.LocationOf(mon.Id))}{boosts}|");
        }

        // This follows the party's list order rather than id order; monsters with no stored offers
        // yield null, and OfType<string> filters them out.
        Add(bld, $"tutorOffers {string.Join(";", run.Party.Monsters.Select(m =>
            run.StoredTutorOffers(m.Id) is { } o ? $"{m.Id}:{string.Join(",", o)}" : null).OfType<string>())}|");
        if (run.Shop is { } shop)
            Add(bld, $"shop {shop.Act} stones {shop.SellingStones} tms {shop.SellingTms}:{string.Join(",", shop.Slots.Select(x => $"{Show(x.Offer)}/{Num(x.Price)}/{x.Sold}"))}|");
        if (run.Offers is { } offers)
            Add(bld, $"offers {string.Join(",", offers.Select(Show))}|");
        // Each unit reads as species, '*' if lured, '^' if shiny, then '@column,row' and any giant
        // size, so lured species 25 at column 3, row 1 gives 25*@3,1.
        if (run.Encounter is { } fight)
            Add(bld, $"enemy L{fight.Level}:{string.Join(",", fight.Units.Select(u => $"{Num(u.SpeciesId)}{(u.Lured ? "*" : "")}{(u.Shiny ? "^" : "")}@{Num(u.Column)},{Num(u.Row)}{(u.Giant == GiantSize.None ? "" : $" {u.Giant}")}"))}|");
        Add(bld, $"amulets {string.Join(",", run.Amulets.Select(a => a.Spec.Id + "x" + Num(a.Count)))}|");
        Add(bld, $"items {string.Join(",", run.BoardItems.Select(Show))}|");
        // The extension's text is appended raw, skipping Add's culture handling, and only when it
        // is non-null.
        if (run.Extension.Digest() is { } extra) bld.Append(extra).Append('|');
        return bld.ToString();
    }

    private static string MonsterBoosts(OwnedMonster m)
    {
        string vit = string.Join(",", Enum.GetValues<Vitamin>().Where(v => m.Vitamins(v) > 0)
            .Select(v => $"{v}x{Num(m.Vitamins(v))}"));
        // Only the four slots 0 to 3 are checked, and each positive cut reads as slot:cut, so a
        // cut of 15 in slot 2 gives 2:15.
        string cuts = string.Join(",", Enumerable.Range(0, 4).Where(slot => m.CastCut(slot) > 0)
            .Select(slot => Num(slot) + ":" + Num(m.CastCut(slot))));
        // Each part carries its own leading space and is empty when absent, so a monster with no
        // boosts adds nothing before its '|'.
        return (vit.Length > 0 ? " vitamins " + vit : "")
            + (cuts.Length > 0 ? " cuts " + cuts : "")
            + (m.Giant == GiantSize.None ? "" : $" giant {m.Giant}")
            + (m.HerdPermille > 0 ? " herd " + Num(m.HerdPermille) : "");
    }

    private static void Add(StringBuilder bld, FormattableString part) =>
        bld.Append(part.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Interpolations nested inside lambdas build plain strings formatted with the current culture,
    /// so integers there go through this helper.
    /// </summary>
    private static string Num(int i) => i.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// An unrecognised offer type falls back to its type name, so it still contributes something to
    /// the digest.
    /// </summary>
    private static string Show(Offer offer) => offer switch
    {
        MonsterOffer o => $"monster {Num(o.SpeciesId)} L{Num(o.Level)} t{Num(o.Tier)} [{o.Moves}]",
        TmOffer o => "tm " + o.TmId,
        StoneOffer o => $"stone {o.Type}x{Num(o.Count)}",
        AmuletOffer o => "amulet " + o.AmuletId,
        VitaminOffer o => $"vitamin {o.Kind}",
        EtherOffer o => $"ether {o.Kind}",
        ItemOffer o => "item " + Show(o.Item),
        _ => offer.GetType().Name,
    };

    private static string Show(CollectorDeal? deal) => deal is null
        ? "none" : $"{Num(deal.WantedSpecies)}>{Num(deal.RewardSpecies)}{(deal.RewardMythical ? " mythical" : "")} act {Num(deal.TradeAct)}";

    private static string Show(BoardItem item)
    {
        string kind = item switch
        {
            StoneItem i => $"stone {i.Type}",
            TmItem i => "tm " + i.TmId,
            AmuletItem i => "amulet " + i.AmuletId,
            PokeballItem i => $"ball {i.Kind}",
            VitaminItem i => $"vitamin {i.Kind}",
            EtherItem i => $"ether {i.Kind}",
            RareCandyItem => "rareCandy",
            _ => item.GetType().Name,
        };
        // A board item reads as its kind, '@', its encoded position, then 't' and its tick.
        return $"{kind}@{JournalArgs.Encode(item.At)}t{Num(item.Tick)}";
    }
}
