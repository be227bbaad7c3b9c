using System.Text.Json.Nodes;
using MonsterChess.Content;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

/// <summary>The roguelike run mode: the road between battles, its visitors and the Tank record.</summary>
public sealed partial class RoguelikeRun : IRunMode
{
    /// <summary>The standing strip that travels in the shared run state, shape preserved exactly.</summary>
    private JsonArray WriteRecentDamage() => new(recentDamage
        .Select(battle => (JsonNode)new JsonArray(battle
            .OrderBy(p => p.Key)
            .Select(p => (JsonNode)new JsonArray(p.Key.ToString(), p.Value))
            .ToArray()))
        .ToArray());

    /// <summary>Reads the streak fields and the last three damage standings; older records lack them and read as 0.</summary>
    private void ReadStreak(JsonObject state)
    {
        WinStreak = Math.Max(0, SaveJson.Int(state, "winStreak", 0));
        // The late streak can never exceed the whole streak; a save holding a larger value is cut
        // down to WinStreak.
        LateWinStreak = Math.Clamp(SaveJson.Int(state, "lateWinStreak", 0), 0, WinStreak);
        recentDamage.Clear();
        // Only the last three battles are kept, matching the strip's length; non-array entries are
        // dropped before the cut, so they never use up one of the three places.
        foreach (JsonArray battle in SaveJson.Arr(state, "recentDamage").OfType<JsonArray>().TakeLast(StreakDamageBattles))
        {
            var standing = new Dictionary<ElementType, int>();
            foreach (JsonArray pair in battle.OfType<JsonArray>())
            {
                // A pair counts only when it is exactly [name, damage] with a known element and
                // positive damage; anything else is skipped, so a malformed battle still adds an
                // empty standing rather than shifting the rest.
                if (pair.Count == 2 && pair[0] is JsonValue key && key.TryGetValue(out string? name) &&
                    SaveJson.Enum<ElementType>(name) is ElementType element &&
                    SaveJson.Int(pair[1], 0) is var damage && damage > 0)
                {
                    standing[element] = damage;
                }
            }
            recentDamage.Add(standing);
        }
    }

    /// <summary>Battles the tank counter has counted so far; saved as <c>tankCounterBattles</c>.</summary>
    public int TankCounterBattles { get; private set; }

    /// <summary>Advances the counter once the run is at act 20 or later, then records the Tank from
    /// <paramref name="fighters"/>: the fighter that received the most damage, banked by monster id and species.</summary>
    private void RecordTank(IReadOnlyList<FighterStats> fighters)
    {
        // The counter only advances from act 20 onward; earlier battles never count.
        if (Act >= 20) TankCounterBattles++;
        // Most damage received names the Tank, the lower monster id breaking ties; a fighter
        // that received nothing never claims it.
        FighterStats? worst = fighters.Where(f => f.Received > 0)
            .OrderByDescending(f => f.Received).ThenBy(f => f.MonsterId).FirstOrDefault();
        // When every fighter took no damage, the Tank from earlier battles stays recorded.
        if (worst != null)
        {
            tankMonsterId = worst.MonsterId;
            tankSimSpecies = worst.SpeciesId;
        }
    }

    /// <summary>The recorded Tank for the save, or null when none is recorded.</summary>
    private JsonObject? WriteTank()
    {
        // A Tank is written only when both its id and species are set.
        if (tankMonsterId is int id && tankSimSpecies is string species)
        {
            return new JsonObject
            {
                ["monster"] = id,
                ["species"] = species,
            };
        }
        return null;
    }

    /// <summary>Reads the counter and the recorded Tank; a species the catalog no longer knows leaves no Tank.</summary>
    private void ReadTank(JsonObject state)
    {
        TankCounterBattles = Math.Max(0, SaveJson.Int(state, "tankCounterBattles", 0));
        tankMonsterId = null;
        tankSimSpecies = null;
        JsonObject? tank = SaveJson.Obj(state, "tank");
        if (tank != null && SaveJson.Str(tank, "species") is string species)
        {
            try
            {
                // Called only for the KeyNotFoundException it throws on an unknown species; the
                // result is not used.
                catalog.BySimId(species);
            }
            catch (KeyNotFoundException)
            {
                // Returning here keeps both Tank fields null, so an unknown species never leaves
                // half a Tank behind.
                return;
            }
            // The species was just confirmed in the catalog; a missing monster id reads as -1,
            // which no party member is expected to match, so TankSpeciesId falls back to the
            // recorded species.
            tankMonsterId = SaveJson.Int(tank, "monster", -1);
            tankSimSpecies = species;
        }
    }

    /// <summary>The Tank's species: the held monster's current species while it is still in the party,
    /// else the recorded species; null when no Tank is recorded.</summary>
    public int? TankSpeciesId =>
        tankMonsterId is int id && Party.Find(id) is { } held ? held.SpeciesId
        : tankSimSpecies is string sim ? catalog.BySimId(sim).Id
        : null;

    /// <summary>The tank counter at the given depth, or null when none remains or no Tank is known.</summary>
    internal TankCounter? TankCounterAt(int depth)
    {
        // The counter is read as if the run had advanced to the given depth: TankCounterBattles
        // plus how far that depth lies past the current Depth.
        int remaining = RunRules.TankCounters(Act, TankCounterBattles + depth - Depth);
        return remaining > 0 && TankSpeciesId is int species ? new TankCounter(species, remaining) : null;
    }

    /// <summary>Whether the TM seller is on this road; it leaves once a TM is bought.</summary>
    public bool TmSellerHere { get; private set; }

    /// <summary>Opens the seller's TM stock in the shop.</summary>
    public IntentResult OpenTmShop() => Journal.Intent("OpenTmShop", () => OpenTmShopCore());

    private IntentResult OpenTmShopCore()
    {
        if (Phase != RunPhase.Placement) return Wrong();
        if (!TmSellerHere) return IntentResult.Refused(NoTmSellerReason);
        Shop.OpenTms(random.TmSeller);
        return IntentResult.Done;
    }

    /// <summary>Buys the TM in the given shop slot; the seller leaves after a sale.</summary>
    public IntentResult BuyTm(int slot, out string? bought)
    {
        string? got = null;
        IntentResult r = Journal.Intent("BuyTm", () => BuyTmCore(slot, out got), slot);
        bought = got;
        return r;
    }

    private IntentResult BuyTmCore(int slot, out string? bought)
    {
        bought = null;
        if (Phase != RunPhase.Placement) return Wrong();
        if (!Shop.SellingTms) return IntentResult.Refused(NoTmsOnSaleReason);
        IntentResult result = Shop.BuyTm(slot, out bought);
        if (result.Ok) TmSellerHere = false;
        return result;
    }

    /// <summary>What selling a TM pays: the seller's rate while the seller's stock is open, else the usual rate.</summary>
    public int TmSellPrice(string tmId)
    {
        int tier = Party.TmLibrary[tmId].Tier;
        // Shop may be null here, and that reads as the usual rate rather than throwing.
        return Shop?.SellingTms ?? false ? Party.Progression.SellerTmSellPrice(tier) : Party.Progression.TmSellPrice(tier);
    }

    /// <summary>
    /// An unknown TM id is passed on with a null price, so Party.SellTm gives the refusal instead
    /// of a lookup failure in TmSellPrice.
    /// </summary>
    public IntentResult SellTm(string tmId) => Journal.Intent("SellTm", () =>
        Party.TmLibrary.ContainsKey(tmId) ? Party.SellTm(tmId, TmSellPrice(tmId)) : Party.SellTm(tmId, null), tmId);

    /// <summary>Lab only: the TM seller presenting beside the placement controls.</summary>
    public void DevSummonTmSeller() => Journal.Call("DevSummonTmSeller", () =>
    {
        // Outside placement a summon clears the seller instead of showing it.
        TmSellerHere = Phase == RunPhase.Placement;
    });

    private void RollTmSeller() => TmSellerHere = random.TmSeller.Chance(
        15 + Start.VisitorChancePercent);

    private void TmSellerLeaves()
    {
        TmSellerHere = false;
        // The seller's stock is closed too, so the seller's rate stops applying once it has gone.
        Shop.CloseTms();
    }

    /// <summary>Whether the stone trader is on this road; it leaves after one trade.</summary>
    public bool TraderHere { get; private set; }

    /// <summary>Whether a stone of the given type can be traded for one of another in-play type.</summary>
    public IntentResult CanTradeStone(ElementType given)
    {
        if (Phase != RunPhase.Placement) return Wrong();
        // The trader is refused as absent when no in-play type other than the given one exists,
        // since there would be nothing to receive.
        if (!TraderHere || !offers.InPlayStoneTypes.Any(type => type != given))
        {
            return IntentResult.Refused(NoTraderReason);
        }
        return Party.StonesOf(given) == 0 ? IntentResult.Refused("You have no stone of that type.") : IntentResult.Done;
    }

    /// <summary>Trades one stone for a random stone of another in-play type.</summary>
    public IntentResult TradeStone(ElementType given, out ElementType received)
    {
        ElementType got = default;
        IntentResult r = Journal.Intent("TradeStone", () => TradeStoneCore(given, out got), given);
        received = got;
        return r;
    }

    private IntentResult TradeStoneCore(ElementType given, out ElementType received)
    {
        // received starts as the given type so a refused trade reports no change.
        received = given;
        IntentResult check = CanTradeStone(given);
        if (!check.Ok) return check;
        ElementType[] choices = offers.InPlayStoneTypes.Where(type => type != given).ToArray();
        // The choice list is non-empty because CanTradeStone already required another in-play
        // type.
        received = choices[random.Trader.NextInt(choices.Length)];
        // The stone is taken before the new one is granted; CanTradeStone already confirmed at
        // least one is held.
        Party.TakeStone(given);
        Party.GrantStones(received, 1);
        TraderHere = false;
        return IntentResult.Done;
    }

    /// <summary>Lab only: the trader presenting beside the placement controls.</summary>
    public void DevSummonTrader() => Journal.Call("DevSummonTrader", () =>
    {
        // Outside placement a summon clears the trader instead of showing it.
        TraderHere = Phase == RunPhase.Placement;
    });

    private void RollTrader() => TraderHere = random.Trader.Chance(
        33 + Start.VisitorChancePercent);

    /// <summary>Whether the move tutor is on this road; it leaves once it has taught a move.</summary>
    public bool TutorHere { get; private set; }

    /// <summary>A held monster's stored offer strip, holder pruned to the live party first; null
    /// until that monster has been asked, then the exact four moves the player saw (spec "Persistent Offers").</summary>
    public IReadOnlyList<string>? StoredTutorOffers(int monsterId) => LiveTutorOffers(monsterId);

    /// <summary>The stored strip only while its holder is still in the party on the exact stamped
    /// species — any mismatch proves the holder left before the strip could resolve.</summary>
    private string[]? LiveTutorOffers(int monsterId)
    {
        // Any holder missing from the party or now on another species loses its strip, so a
        // monster that left and one that changed species both start from a fresh draw.
        foreach (int stale in tutorOffers.Where(p => Party.Find(p.Key)?.SpeciesId !=
                                                     p.Value.SpeciesId).Select(p => p.Key).ToArray())
        {
            tutorOffers.Remove(stale);
        }
        return tutorOffers.TryGetValue(monsterId, out TutorDraw live) ? live.Moves : null;
    }

    /// <summary>What the tutor charges for one move — <see cref="RunRules.TutorPrice"/>'s
    /// schedule off the move's own learn level (spec "The tutor"); the tariff label reads the
    /// same figure the debit charges, never a local copy.</summary>
    public int TutorPrice(string spellId) => RunRules.TutorPrice(Party.Catalog.Spells[spellId].LearnLevel);

    /// <summary>The tutor's offer strip for one monster: up to four moves it can learn, drawn on the
    /// first ask and stored until the monster leaves the party or the tutor leaves; only a reroll
    /// redraws it (spec "Persistent Offers"). Refused when a draw has nothing to offer.</summary>
    public IntentResult TutorOffers(int monsterId, out IReadOnlyList<string> offers)
    {
        IReadOnlyList<string> got = [];
        IntentResult r = Journal.Intent("TutorOffers", () => TutorOffersCore(monsterId, out got), monsterId);
        offers = got;
        return r;
    }

    private IntentResult TutorOffersCore(int monsterId, out IReadOnlyList<string> offers)
    {
        offers = [];
        IntentResult check = CanAskTutor(monsterId, out OwnedMonster monster);
        if (!check.Ok) return check;
        string[]? stored = LiveTutorOffers(monsterId);
        if (stored == null)
        {
            stored = DrawTutorOffers(monster, []);
            if (stored.Length == 0) return IntentResult.Refused(NothingToTeachReason);
            tutorOffers[monsterId] = new TutorDraw(monster.SpeciesId, stored);
        }
        offers = stored;
        return IntentResult.Done;
    }

    /// <summary>Redraws one held monster's strip from the current pool for 2 gold: the moves the player
    /// just saw are left out whenever at least four other candidates remain. A failed spend or an
    /// empty pool changes nothing.</summary>
    public IntentResult TutorReroll(int monsterId) =>
        Journal.Intent("TutorReroll", () => TutorRerollCore(monsterId), monsterId);

    private IntentResult TutorRerollCore(int monsterId)
    {
        IntentResult check = CanAskTutor(monsterId, out OwnedMonster monster);
        if (!check.Ok) return check;
        // The strip about to be replaced is read before paying, so its moves can be kept out of
        // the redraw.
        string[] avoid = LiveTutorOffers(monsterId) ?? [];
        // The empty-pool check runs before the spend, so a reroll with nothing to draw never costs
        // the 2 gold.
        if (Candidates(monster).Length == 0) return IntentResult.Refused(NothingToTeachReason);
        IntentResult pay = Party.TrySpendGold(2);
        // The new strip is stored only when the gold went through; on a failed spend the old strip
        // stays as it was.
        if (pay.Ok) tutorOffers[monsterId] = new TutorDraw(
            monster.SpeciesId, DrawTutorOffers(monster, avoid));
        return pay;
    }

    /// <summary>Teaches the chosen offered move at its tutor price; every check runs before any
    /// write, and a learning refusal wins over a gold refusal. The tutor leaves afterwards.</summary>
    public IntentResult TutorTeach(int monsterId, string spellId, int slot) =>
        Journal.Intent("TutorTeach", () => TutorTeachCore(monsterId, spellId, slot), monsterId, spellId, slot);

    private IntentResult TutorTeachCore(int monsterId, string spellId, int slot)
    {
        IntentResult check = CanAskTutor(monsterId, out OwnedMonster monster);
        if (!check.Ok) return check;
        if (!Party.Catalog.Spells.TryGetValue(spellId, out SpellSpec? spell) || !Party.Catalog.CanLearn(monster.SpeciesId, spellId))
        {
            return spell == null ? IntentResult.Refused(NotOfferedReason)
                : IntentResult.Refused(Meta.Party.CantLearnReason(Party.Catalog.ById(monster.SpeciesId).Name, spell.Name));
        }
        // The move must sit in the monster's live stored strip; a move it could learn but was
        // never offered is refused.
        if (LiveTutorOffers(monsterId) is not { } stored ||
            !System.Linq.Enumerable.Contains(stored, spellId))
        {
            return IntentResult.Refused(NotOfferedReason);
        }
        // Learning is checked before gold is spent, so a learning refusal is reported ahead of a
        // gold refusal and nothing is paid for a move that can't be taught.
        IntentResult learn = Party.CanLearn(monsterId, spellId, slot);
        if (!learn.Ok) return learn;
        IntentResult pay = Party.TrySpendGold(TutorPrice(spellId));
        if (!pay.Ok) return pay;
        // All checks have passed at this point; teaching comes before the tutor leaves, and
        // leaving also drops every stored strip.
        monster.Teach(spellId, slot);
        TutorLeaves();
        return IntentResult.Done;
    }

    /// <summary>Lab only: the tutor presenting beside the placement controls, its revolving offers intact.</summary>
    public void DevSummonTutor() => Journal.Call("DevSummonTutor", () =>
    {
        // Only TutorHere is set; the stored strips are left as they are.
        TutorHere = Phase == RunPhase.Placement;
    });

    /// <summary>
    /// Every shared check that comes before a specific monster's own answer, in the same order the
    /// UI reads them. <paramref name="monster"/> is set only once the party-membership check passes —
    /// it is the caller's job to read it and nowhere else to find it again.
    /// </summary>
    private IntentResult CanAskTutor(int monsterId, out OwnedMonster monster)
    {
        // Callers must read monster only after a Done result; on a refusal it is still null.
        monster = null!;
        if (Phase != RunPhase.Placement) return Wrong();
        if (!TutorHere) return IntentResult.Refused(NoTutorReason);
        OwnedMonster? found = Party.Find(monsterId);
        if (found == null) return IntentResult.Refused("That monster is not in your party.");
        monster = found;
        return IntentResult.Done;
    }

    private string[] Candidates(OwnedMonster monster)
    {
        return Party.Catalog.Learnset(monster.SpeciesId).Select(s => s.Id)
            .Where(id => !monster.Moves.Knows(id) && !monster.Available.Contains(id)).ToArray();
    }

    /// <summary>Four distinct candidates off a private copy; fewer than four candidates overall offer
    /// every candidate. When at least four candidates lie outside <paramref name="avoid"/>, those in it
    /// are dropped from the copy first.</summary>
    private string[] DrawTutorOffers(OwnedMonster monster, IReadOnlyCollection<string> avoid)
    {
        List<string> pick = [.. Candidates(monster)];
        List<string> fresh = [.. pick.Where(id => !avoid.Contains(id))];
        // The avoided moves are dropped only if at least four others remain; with 6 candidates and
        // 4 avoided, just 2 are fresh, so all 6 stay in the pool.
        if (fresh.Count >= TutorOfferCount) pick = fresh;
        List<string> drawn = [];
        // Each pick is removed from the pool, so the drawn moves are distinct and at most four
        // long.
        while (drawn.Count < TutorOfferCount && pick.Count > 0)
        {
            int index = random.Tutor.NextInt(pick.Count);
            drawn.Add(pick[index]);
            pick.RemoveAt(index);
        }
        return [.. drawn];
    }

    /// <summary>Rolls whether the tutor visits this road.</summary>
    private void RollTutor() => TutorHere = random.Tutor.Chance(
        15 + Start.VisitorChancePercent);

    /// <summary>Gone: the tutor leaves, as does its stored offer strip.</summary>
    private void TutorLeaves()
    {
        TutorHere = false;
        tutorOffers.Clear();
    }

    /// <summary>The reason a monster cannot pay a stone price — the count
    /// <see cref="RunRules.GiantMakerStones"/> asks, in any of its types.</summary>
    public static string NeedStonesReason(int count, IReadOnlyList<ElementType> types) =>
        $"Needs {count} {string.Join(" or ", types)} stones.";

    /// <summary>The encounter on the road, if any.</summary>
    public EventSpec? Visitor { get; private set; }

    /// <summary>The stray's species when the visitor is a stray.</summary>
    public int? VisitorSpecies { get; private set; }

    /// <summary>
    /// Without a visitor or a cost the gold shown is 0.
    /// </summary>
    public int VisitorGold => Visitor?.Cost?.GoldAt(Act) ?? 0;

    /// <summary>The visitor's authored line for the scene window, its placeholders filled.</summary>
    public string VisitorLine
    {
        get
        {
            if (Visitor == null) return string.Empty;
            string line = Visitor.Line
                .Replace("{gold}", VisitorGold.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal)
                .Replace("{price}", StonePrice.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal)
                .Replace("{stones}", RunRules.CrafterStones(Act).ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal)
                .Replace("{tms}", RunRules.CrafterTms(Act).ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal);
            // {ware} is filled only when a ware was drawn; otherwise the placeholder stays in the
            // line.
            if (VisitorWare is { } ware) line = line.Replace("{ware}", RunRules.WareName(ware), StringComparison.Ordinal);
            return VisitorSpecies is { } sp ? line.Replace("{name}", catalog.ById(sp).Name, StringComparison.Ordinal) : line;
        }
    }

    /// <summary>The reason a stones visitor cannot be served — HP already full for a heal-only one,
    /// or a Mythical lure already on its way — else null.</summary>
    public string? StonesVisitorBlocked
    {
        get
        {
            if (Visitor is not { Accepts: EventAccepts.Stones }) return null;
            if (WastedAtFullHp()) return FullHpReason;
            return Visitor.Outcomes is [LureOutcome] && LureDepth != null ? LurePendingReason : null;
        }
    }

    /// <summary>Lab only: seeded sessions jump acts and depths without simulating battles, and
    /// scripted ones swap in a hand-built event pool.</summary>
    internal void DevSetAct(int act) => Act = act;
    internal void DevSetDepth(int depth) => Depth = depth;
    internal void DevSetHp(int hp) => Hp = hp;
    internal void DevSetEvents(IReadOnlyList<EventSpec> list) => events = list;

    /// <summary>Whether the visitor will take the given party monster.</summary>
    public IntentResult CanGiveMonster(int monsterId)
    {
        return Check(EventAccepts.Monster, Party.Find(monsterId) == null
            ? IntentResult.Refused("That monster is not in your party.") : IntentResult.Done, monsterId);
    }

    /// <summary>Hands over one of the visitor's asking monsters.</summary>
    public IntentResult GiveMonster(int monsterId, out EventReport report)
    {
        EventReport? got = null;
        IntentResult r = Journal.Intent("GiveMonster", () => Use(CanGiveMonster(monsterId), () => { }, out got, monsterId), monsterId);
        // report is read only when the intent succeeded; on a refusal it may be null despite the
        // non-null type.
        report = got!;
        return r;
    }

    public IntentResult CanGiveGold() => Check(EventAccepts.Gold, IntentResult.Done);
    public IntentResult GiveGold(out EventReport report)
    {
        EventReport? got = null;
        IntentResult r = Journal.Intent("GiveGold", () => Use(CanGiveGold(), () => { }, out got));
        report = got!;
        return r;
    }

    /// <summary>Whether the visitor can be taken on at the chosen spot.</summary>
    public IntentResult CanTakeVisitor(Location at) =>
        Check(EventAccepts.Nothing, Party.CanPlaceNew(at));

    public IntentResult TakeVisitor(Location at, out EventReport report)
    {
        EventReport? got = null;
        IntentResult r = Journal.Intent("TakeVisitor", () => Use(CanTakeVisitor(at), () => { }, out got, null, at), at);
        report = got!;
        return r;
    }

    /// <summary>Lab only: summons one named event into the open road's visitor slot.</summary>
    public void DevSummonVisitor(string eventId) => Journal.Call("DevSummonVisitor", () => DevSummonVisitorCore(eventId), eventId);
    private void DevSummonVisitorCore(string eventId)
    {
        // Outside placement the summon does nothing; an unknown event id makes First throw.
        if (Phase == RunPhase.Placement) Show(events.First(e => e.Id == eventId));
    }

    /// <summary>Post-battle regional step — opens the visitor without a road roll, drawing its
    /// stray the same way a rolled one would.</summary>
    internal void StartEvent(EventSpec spec) => Show(spec);

    /// <summary>Presents a visitor, drawing a stray's species and a ware's item.</summary>
    private void Show(EventSpec? spec)
    {
        // Slots are cleared before the new visitor is set, so nothing from the previous visitor
        // carries over.
        ClearSlots();
        Visitor = spec;
        // Species and ware are drawn fresh on every Show, so reshowing the same spec can present a
        // different stray or ware.
        VisitorSpecies = spec?.IsStray == true ? offers.StraySpecies(Act, random.Events) : null;
        VisitorWare = spec?.Outcomes is [WareOutcome] ? DrawWare() : null;
    }

    private void ClearVisitor()
    {
        Visitor = null;
        VisitorSpecies = null;
        VisitorWare = null;
        ClearSlots();
    }

    /// <summary>Clears the visitor, then rolls a new one unless two or more of the trader, sellers,
    /// tutor, collector and rancher are already on this road.</summary>
    internal void RollVisitor()
    {
        ClearVisitor();
        bool[] heres = [TraderHere, SellerHere, TmSellerHere, TutorHere, CollectorHere, RancherHere];
        // Two or more standing visitors stop the roll entirely, and the events random is not
        // advanced in that case.
        if (heres.Count(here => here) >= 2) return;
        // Every visitor roll adds the start's VisitorChancePercent to its own base: 35 here, 33
        // for the trader, 15 for the tutor and the TM seller.
        if (random.Events.Chance(35 + Start.VisitorChancePercent))
        {
            Show(DrawEvent());
        }
    }

    /// <summary>Reference-probe witness: which value the next pass's visitor roll starts from.</summary>
    internal int DevNextEventsRoll() => random.Events.NextInt(1_000_000);

    // --- shared check shape -------------------------------------------------------------------
    private IntentResult Check(EventAccepts kind, IntentResult owned,
        int? monsterId = null)
    {
        if (Phase != RunPhase.Placement) return Wrong();
        if (Visitor == null) return IntentResult.Refused(NoVisitorReason);
        if (Visitor.Accepts != kind) return IntentResult.Refused("That's not what they want.");
        // A blocked stones visitor is refused before the player's own input is checked, so that
        // reason is the one shown.
        if (kind == EventAccepts.Stones && StonesVisitorBlocked is { } blocked)
        {
            return IntentResult.Refused(blocked);
        }
        // Ownership is checked before the giant maker, which relies on the monster being in the
        // party.
        if (!owned.Ok) return owned;
        if (kind == EventAccepts.Monster && Visitor.Outcomes is [GiantOutcome] &&
            CheckGiantMaker(monsterId!.Value) is { Ok: false } giant)
        {
            return giant;
        }
        // Costs need the gold and must leave at least 1 HP; a roadside that only restores HP is
        // also refused while the party is already at full HP.
        if (Visitor.Cost is { } cost)
        {
            if (Party.Gold < cost.GoldAt(Act)) return IntentResult.Refused("Not enough gold.");
            // The cost must leave at least 1 HP: at 5 HP, a cost of 4 passes and a cost of 5 is
            // refused.
            if (Hp - cost.Hp < 1) return IntentResult.Refused(TooHurtReason);
        }
        if (WastedAtFullHp()) return IntentResult.Refused(FullHpReason);
        return IntentResult.Done;
    }

    /// <summary>True when party HP is already full while this event is one whose every outcome
    /// is an HP gain to the party — the roadside.</summary>
    private bool WastedAtFullHp() => IsHealOnlyAtFullHp(Visitor);

    /// <summary>Same full-HP + heal-only rule for any spec (visitor or road draw).</summary>
    private bool IsHealOnlyAtFullHp(EventSpec? spec) => Hp == 20
        && spec?.Outcomes is { Count: > 0 } outcomes
        && outcomes.All(o => o is HpOutcome { Amount: > 0 });

    private IntentResult CheckGiantMaker(int monsterId)
    {
        OwnedMonster monster = Party.Find(monsterId)!;
        // Ditto is refused outright, before size and stones are checked.
        if (monster.SpeciesId == EncounterGenerator.Ditto) return IntentResult.Refused(DittoGrowReason);
        if (monster.Giant == GiantSize.Huge) return IntentResult.Refused(HugeAlreadyReason);
        IReadOnlyList<ElementType> types = GiantTypesOf(monster);
        // The stone count depends on the monster's current giant size, and any of its one or two
        // types may pay it.
        return Party.StonePlan(types, RunRules.GiantMakerStones(monster.Giant)) != null ? IntentResult.Done
            : IntentResult.Refused(NeedStonesReason(RunRules.GiantMakerStones(monster.Giant), types));
    }

    private IReadOnlyList<ElementType> GiantTypesOf(OwnedMonster monster)
    {
        Species species = catalog.ById(monster.SpeciesId);
        return species.Type2 is { } second ? [species.Type1, second] : [species.Type1];
    }
}
