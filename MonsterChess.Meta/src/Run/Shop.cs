using MonsterChess.Content;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using System.Text.Json.Nodes;

namespace MonsterChess.Meta.Run;

/// <summary>
/// The shop: a slot list produced by a GameMode, priced and bought with an existing Party's gold.
///
/// Besides the main floor it can open a stone stall or a TM stall; an open stall sets the main
/// floor aside and puts it back when it closes. A reroll re-stocks whatever is open for a flat
/// price. The whole state, including an open stall and the floor set aside, is written to and
/// read back from a save snapshot.
/// </summary>
public sealed class Shop
{
    public const string NoSuchSlotReason = "There is no such offer.";
    public const string SoldReason = "That has already been bought.";
    public const string NotAStoneReason = "That isn't a stone.";
    public const string NotATmReason = "That isn't a TM.";
    public const string NotAnItemReason = "That isn't an item.";

    private readonly OfferBuilder offers;
    private readonly Party party;
    private readonly DeterministicRandom rng;
    private readonly GameMode mode;
    private readonly RunJournal journal;
    /// <summary>
    /// Null whenever no stall is open; a stall's close puts this array back as the live slots.
    /// </summary>
    private ShopSlot[] aside;          // the main floor, set aside while a stall is open
    private DeterministicRandom stoneRng;   // the stone seller's own roll
    /// <summary>
    /// At most one of stoneRng and tmRng is set at a time, since opening either stall first closes
    /// the other.
    /// </summary>
    private DeterministicRandom tmRng;      // the TM seller's own roll, out of the main roll
    private const string StonesStall = "stones";   // how a resumed shop re-opens the stall it had open
    private const string TmsStall = "tms";
    private ShopSlot[] slots = Array.Empty<ShopSlot>();

    public Shop(OfferBuilder offers, Party party, int act, DeterministicRandom rng,
                GameMode? mode = null, RunJournal? journal = null)
    {
        this.journal = journal ?? party.Journal;
        this.offers = offers;
        this.party = party;
        this.rng = rng;
        this.mode = mode ?? GameMode.Capture;
        Restock(act);
    }

    public IReadOnlyList<ShopSlot> Slots => slots;

    /// <summary>The act the stock was rolled for; a new act restocks.</summary>
    public int Act { get; private set; }

    /// <summary>What a reroll costs — a flat convenience price, not a scaled one.</summary>
    public int RerollPrice => 2;

    /// <summary>True while the elemental stall is open, the main floor set aside rather than lost.</summary>
    public bool SellingStones => stoneRng is not null;

    /// <summary>True while the TM stall is open, the main floor set aside the same way.</summary>
    public bool SellingTms => tmRng is not null;

    internal void Restock(int act)
    {
        // Closing both stalls first returns the old floor, which Stock then replaces, so a restock
        // never leaves a stall open over a stale floor.
        CloseStones();
        CloseTms();
        Act = act;
        Stock();
    }

    internal void OpenStones(DeterministicRandom rng)
    {
        // Opening an already open stall is a no-op, so a second call does not overwrite the floor
        // set aside with the stall's own stock.
        if (SellingStones) return;
        // The TM stall must close before the floor is saved; otherwise aside would capture the TM
        // stock instead of the main floor.
        CloseTms();
        aside = slots;       // the floor was here first; whatever it had still has it
        stoneRng = rng;
        StockStones();
    }

    internal void CloseStones()
    {
        if (!SellingStones) return;
        stoneRng = null;
        PutStockBack();
    }

    internal void OpenTms(DeterministicRandom rng)
    {
        if (SellingTms) return;
        // Same order as for stones: close the other stall first so aside receives the real main
        // floor.
        CloseStones();
        aside = slots;       // the floor was what it was, unless the stones stall stands between
        tmRng = rng;
        StockTms();
    }

    internal void CloseTms()
    {
        if (!SellingTms) return;
        tmRng = null;
        PutStockBack();
    }

    /// <summary>Closing a stall puts the floor back the way it was found.</summary>
    private void PutStockBack()
    {
        // Sold marks on the floor survive, because the same slot objects come back.
        slots = aside;
        aside = null;
    }

    /// <summary>Buys the stall's stone and leaves. The seller's next offer is a NEW stall, therefore a new roll.</summary>
    internal IntentResult BuyStone(int slot, out ElementType bought)
    {
        bought = default;
        IntentResult affordable = CanAfford(slot);
        if (!affordable.Ok) return affordable;
        if (slots[slot].Offer is not StoneOffer stone) return IntentResult.Refused(NotAStoneReason);
        // Gold is spent before stones are granted; the stall closes after, so a stone bought once
        // cannot be bought again from the same stall.
        party.TrySpendGold(slots[slot].Price);      // TrySpendGold cannot fail after CanAfford accepted the slot.
        party.GrantStones(stone.Type, stone.Count);
        bought = stone.Type;
        CloseStones();
        return IntentResult.Done;
    }

    /// <summary>Buys the stall's TM and leaves; the grant is the party's own gate.</summary>
    internal IntentResult BuyTm(int slot, out string bought)
    {
        bought = null;
        IntentResult affordable = CanAfford(slot);
        if (!affordable.Ok) return affordable;
        if (slots[slot].Offer is not TmOffer tm) return IntentResult.Refused(NotATmReason);
        party.TrySpendGold(slots[slot].Price);      // TrySpendGold cannot fail after CanAfford accepted the slot.
        // Once the gold is gone a refused grant would take the player's money for nothing, so it
        // fails loudly instead.
        RequireOfferAccepted(party.GrantTm(tm.TmId));
        bought = tm.TmId;
        CloseTms();
        return IntentResult.Done;
    }

    /// <summary>Buys the slot's power item and marks it sold.</summary>
    internal IntentResult BuyItem(int slot, out BoardItem bought)
    {
        bought = null;
        IntentResult affordable = CanAfford(slot);
        if (!affordable.Ok) return affordable;
        if (slots[slot].Offer is not ItemOffer item) return IntentResult.Refused(NotAnItemReason);
        party.TrySpendGold(slots[slot].Price);      // TrySpendGold cannot fail after CanAfford accepted the slot.
        // Items stay on the floor marked sold, unlike stones and TMs, whose stall closes after one
        // purchase.
        slots[slot].Sold = true;
        bought = item.Item;
        return IntentResult.Done;
    }

    /// <summary>Why a buy from that slot cannot happen yet: the slot is real, unsold and affordable.</summary>
    private IntentResult CanAfford(int slot)
    {
        // The range check comes first, since every later check indexes the slot.
        if (slot < 0 || slot >= slots.Length) return IntentResult.Refused(NoSuchSlotReason);
        ShopSlot candidate = slots[slot];
        if (candidate.Sold) return IntentResult.Refused(SoldReason);
        if (party.Gold < candidate.Price) return IntentResult.Refused("Not enough gold.");
        return IntentResult.Done;
    }

    /// <summary>Spends the reroll price on a fresh mode slot set and reports why it failed.</summary>
    public IntentResult Reroll() => journal.Intent("Reroll", RerollCore);

    /// <summary>The reroll behind its journal entry. While a stall is open the reroll re-rolls THAT stall.</summary>
    private IntentResult RerollCore()
    {
        // A refused spend leaves the stock as it was and returns the refusal unchanged.
        IntentResult spend = party.TrySpendGold(RerollPrice);
        // Stalls are checked before the main floor, so the floor set aside is never re-rolled
        // while a stall is open.
        if (spend.Ok && SellingStones) StockStones();
        else if (spend.Ok && SellingTms) StockTms();
        else if (spend.Ok) Stock();
        return spend;
    }

    /// <summary>
    /// Mode stock draws from the main roll, while stall stock draws from each seller's own roll.
    /// </summary>
    private void Stock() => slots = mode.StockShop(offers, Act, rng).ToArray();

    /// <summary>The elemental stall's stock: four stone types, one stone each, priced by type (RunRules.StonePrice).</summary>
    private void StockStones() => slots = offers.StoneTypes(party, 4, stoneRng)
        .Select(type => new ShopSlot(new StoneOffer(type, 1), RunRules.StonePrice(type))).ToArray();

    /// <summary>The TM stall's stock: four TMs, priced by tier (RunRules.TmPrice).</summary>
    private void StockTms() => slots = offers.Tms(Act, 4, tmRng, party)
        .Select(id => new ShopSlot(new TmOffer(id), RunRules.TmPrice(offers.TierOf(id)))).ToArray();

    /// <summary>
    /// Guards the invariant that an offer is not paid for unless the grant is accepted: a grant
    /// refused after payment fails closed.
    /// </summary>
    private static void RequireOfferAccepted(IntentResult result)
    {
        if (!result.Ok)
        {
            throw new InvalidOperationException(
                "The shop's offer was refused after payment: " + result.Reason);
        }
    }

    /// <summary>Rebuilds a shop over a resumed run's party; slots and sold marks continue where they were.</summary>
    internal Shop(OfferBuilder offers, Party party, DeterministicRandom rng, GameMode mode, RunJournal journal, JsonObject state, SaveIds ids,
                  DeterministicRandom sellerRng, DeterministicRandom tmSellerRng)
    {
        this.journal = journal;
        this.offers = offers;
        this.party = party;
        this.rng = rng;
        this.mode = mode;
        // An act below 1 or missing in the save becomes 1.
        Act = Math.Max(1, SaveJson.Int(state, "act", 1));
        slots = ReadSlots(SaveJson.Arr(state, "slots"), ids, mode);
        // A stall is restored only when both a saved floor and a known stall name are present; any
        // other stall value keeps the slots as saved with no stall open.
        if (state["aside"] is JsonArray floor) switch (SaveJson.Str(state, "stall"))
        {
            case StonesStall: stoneRng = sellerRng; aside = ReadSlots(floor, ids, mode); break;
            case TmsStall:    tmRng = tmSellerRng;  aside = ReadSlots(floor, ids, mode); break;
        }
    }

    /// <summary>
    /// The stall name matches the stall open now, so reading it back restores the same seller roll.
    /// </summary>
    internal JsonObject WriteSnapshot() => new()
    {
        ["act"] = Act,
        ["slots"] = WriteSlots(slots, mode),
        ["aside"] = aside is null ? null : WriteSlots(aside, mode),
        ["stall"] = SellingStones ? StonesStall : SellingTms ? TmsStall : null,
    };

    private static JsonArray WriteSlots(IEnumerable<ShopSlot> slots, GameMode mode) => new(slots.Select(s => (JsonNode)new JsonObject
    {
        ["offer"] = OfferJson.Write(s.Offer, mode),
        ["price"] = s.Price,
        ["sold"] = s.Sold,
    }).ToArray());

    /// <summary>
    /// Entries whose offer can't be read back are dropped, so saved slot indices may shift;
    /// negative prices read as 0.
    /// </summary>
    private static ShopSlot[] ReadSlots(JsonArray saved, SaveIds ids, GameMode mode) => saved
        .OfType<JsonObject>()
        .Select(s => OfferJson.ReadOffer(s["offer"], ids, mode) is { } offer
            ? new ShopSlot(offer, Math.Max(0, SaveJson.Int(s, "price"))) { Sold = SaveJson.Bool(s, "sold") }
            : null)
        .OfType<ShopSlot>().ToArray();
}
