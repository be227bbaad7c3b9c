using System.Text.Json;
using System.Text.Json.Nodes;
using MonsterChess.Content;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Run;

public sealed partial class RoguelikeRun : IRunMode
{
    /// <summary>
    /// This is the base daily chance. RollSeller adds the start's visitor bonus to it.
    /// </summary>
    const int StoneChancePercent = 15;

    static Encounter ReadEncounter(JsonObject saved, SaveIds ids)
    {
        // An unknown kind, or an encounter with no readable units, yields null rather than a
        // partial encounter.
        if (SaveJson.Enum<NodeKind>(SaveJson.Str(saved, "kind")) is not { } kind) return null!;
        var themes = SaveJson.Arr(saved, "themes");
        // A "themes" array takes precedence. Older saves carry a single "theme", and a missing or
        // unreadable theme yields none. Unknown types in the array are skipped.
        var themeTypes = themes.Count > 0
            ? themes.Select(t => SaveJson.Enum<ElementType>(SaveJson.Str(t))).OfType<ElementType>().ToArray()
            : SaveJson.Enum<ElementType>(SaveJson.Str(saved, "theme")) is { } one ? new[] { one } : [];
        var hunted = saved["hunted"] is { } h ? ids.Species(h) : null;
        var units = SaveJson.Arr(saved, "units").OfType<JsonArray>().Where(u => u.Count >= 3)
            .Select(u =>
            {
                if (ids.Species(u[0]) is not { } species) return null!;
                // Saved moves are used only when at least one of them is still known. Otherwise
                // moves stays null.
                var moves = u.Count > 4 && u[4] is JsonArray ms && ms.Any(m => ids.Move(SaveJson.Str(m)) is not null)
                    ? ids.Moves(ms, species) : null;
                return new EncounterUnit(species, SaveJson.Int(u[1]), SaveJson.Int(u[2]),
                    u.Count > 3 ? SaveJson.Enum<GiantSize>(SaveJson.Str(u[3])) ?? GiantSize.None : GiantSize.None,
                    moves,
                    Hunts: hunted is not null && u.Count > 5 && u[5] is JsonValue v && v.TryGetValue(out bool x) && x,
                    Lured: u.Count > 6 && u[6] is JsonValue w && w.TryGetValue(out bool y) && y,
                    Shiny: u.Count > 7 && u[7] is JsonValue z && z.TryGetValue(out bool xz) && xz);
            })
            .Where(e => e is not null).ToArray();
        if (units.Length == 0) return null!;
        // A missing or zero level is raised to 1.
        return new Encounter(kind, SaveJson.Int(saved, "depth"), Math.Max(1, SaveJson.Int(saved, "level", 1)), themeTypes, units!)
            { Hunted = hunted,
              Herd = saved["herd"] is JsonValue vH && vH.TryGetValue(out bool h2) && h2,
              Strong = saved["strong"] is JsonValue vS && vS.TryGetValue(out bool s2) && s2,
              SquadName = SaveJson.Str(saved, "squad") };
    }

    // A collector's deal, as a fixed-order quadruple.
    static JsonNode? WriteDeal(CollectorDeal? deal) => deal is null ? null
        : new JsonArray(deal.WantedSpecies, deal.RewardSpecies, deal.RewardMythical, deal.TradeAct);
    static CollectorDeal? ReadDeal(JsonNode node, SaveIds ids)
    {
        // The four entries must be in the order WriteDeal writes them. Any other shape reads as no
        // deal.
        if (node is not JsonArray { Count: 4 } trade) return null;
        return ids.Species(trade[0]) is { } wanted && ids.Species(trade[1]) is { } reward
            ? new CollectorDeal(wanted, reward, trade[2] is JsonValue v && v.TryGetValue(out bool m) && m, SaveJson.Int(trade[3]))
            : null!;
    }

    // A match's stat factors, as fourteen numbers in a fixed order.
    static JsonArray WriteMatch(MatchFactors match) => new(new Ratio[]
        { match.MaxHp, match.Attack, match.Defense, match.SpecialAttack, match.SpecialDefense, match.AttackInterval, match.MoveInterval }
        .SelectMany(r => new JsonNode[] { r.Numerator, r.Denominator }).ToArray());
    static MatchFactors? ReadMatch(JsonArray saved)
    {
        // Fourteen numbers are seven numerator and denominator pairs, as WriteMatch writes them. A
        // wrong count or any null entry reads as no match.
        if (saved is not { Count: 14 } || saved.Any(n => n is null)) return null;
        Ratio R(int i) => new(saved[i]!.GetValue<long>(), saved[i + 1]!.GetValue<long>());
        return new MatchFactors(R(0), R(2), R(4), R(6), R(8), R(10), R(12));
    }

    /// <summary>One side dish in this run: a rare candy, or whatever the mode's extension
    /// carries.</summary>
    BoardItem WareItem(StoneWare ware) => ware == StoneWare.RareCandy ? new RareCandyItem(default, 0)
        : Extension.WareItem(ware) ?? throw new InvalidOperationException($"There is no {ware}.");
    /// <summary>Which of this run's dishes a buying visitor is after, drawn from the event
    /// stream.</summary>
    StoneWare DrawWare() => (StoneWare)random.Events.NextInt(3);

    // A mimic's whole unit is on file: what it is, under what stat block, its moves and
    // where it stands.
    static JsonObject WriteMimicUnit(MimicUnit unit)
    {
        var unitSave = new JsonObject();
        unitSave["species"] = unit.SpeciesId;
        unitSave["level"] = unit.Level;
        unitSave["moves"] = OfferJson.Moves(unit.Moves);
        unitSave["castCuts"] = SaveJson.Ints(unit.CastCuts);
        unitSave["stats"] = SaveJson.Ints(new[] { unit.Stats.MaxHp, unit.Stats.Attack, unit.Stats.Defense, unit.Stats.SpecialAttack,
            unit.Stats.SpecialDefense, unit.Stats.EnergyMax, unit.Stats.EnergyPerAttack, unit.Stats.AttackInterval, unit.Stats.MoveInterval, unit.Stats.Range });
        unitSave["giant"] = unit.Giant.ToString();
        unitSave["shiny"] = unit.Shiny;
        unitSave["column"] = unit.Column;
        unitSave["row"] = unit.Row;
        return unitSave;
    }
    static MimicUnit? ReadMimicUnit(JsonObject saved, SaveIds ids)
    {
        if (ids.Species(saved["species"]) is not { } species) return null;
        var stats = SaveJson.Ints(SaveJson.Arr(saved, "stats")).ToArray();
        // Exactly ten stats are needed, in the order WriteMimicUnit writes them. Otherwise the
        // unit is dropped.
        if (stats.Length != 10) return null;
        return new MimicUnit(species, Math.Max(1, SaveJson.Int(saved, "level", 1)),
            ids.Moves(saved["moves"] as JsonArray, species),
            SaveJson.Ints(SaveJson.Arr(saved, "castCuts")).ToArray(),
            new UnitStats(stats[0], stats[1], stats[2], stats[3], stats[4], stats[5], stats[6], stats[7], stats[8], stats[9]),
            SaveJson.Enum<GiantSize>(SaveJson.Str(saved, "giant")) ?? GiantSize.None, SaveJson.Bool(saved, "shiny"),
            SaveJson.Int(saved, "column"), SaveJson.Int(saved, "row"));
    }

    /// <summary>Whether the stone seller has turned up at the keeper's door today.</summary>
    public bool SellerHere { get; private set; }

    /// <summary>Opens the stone seller's stall, when he is here.</summary>
    public IntentResult OpenStoneShop() => Journal.Intent(nameof(OpenStoneShop), () => OpenStoneShopCore());

    IntentResult OpenStoneShopCore()
    {
        if (Phase != RunPhase.Placement) return Wrong();
        if (!SellerHere) return IntentResult.Refused(NoSellerReason);
        // The stall's stock comes from the seller's own random stream, keeping it apart from the
        // other streams.
        Shop.OpenStones(random.Seller);
        return IntentResult.Done;
    }

    /// <summary>Buys the stone in one of the stall's slots; the seller leaves once he has sold.</summary>
    public IntentResult BuyStone(int slot, out ElementType bought)
    {
        // An out parameter can't be captured by the lambda, so the result goes through a local
        // first.
        ElementType got = default;
        var result = Journal.Intent(nameof(BuyStone), () => BuyStoneCore(slot, out got), slot);
        bought = got;
        return result;
    }

    IntentResult BuyStoneCore(int slot, out ElementType bought)
    {
        bought = default;
        if (Phase != RunPhase.Placement) return Wrong();
        if (!Shop.SellingStones) return IntentResult.Refused(NoStonesOnSaleReason);
        var result = Shop.BuyStone(slot, out bought);
        // The seller leaves only after a sale succeeds. A refused purchase keeps him here.
        if (result.Ok) SellerHere = false;
        return result;
    }

    /// <summary>Send the seller whose goods are out on his way without trading.</summary>
    public IntentResult SkipSeller() => Journal.Intent(nameof(SkipSeller), () => SkipSellerCore());

    IntentResult SkipSellerCore()
    {
        if (Phase != RunPhase.Placement) return Wrong();
        // When both stalls are open, stones take precedence over TMs.
        if (Shop.SellingStones) SellerLeaves();
        else if (Shop.SellingTms) TmSellerLeaves();
        else return IntentResult.Refused(NoSellerGoodsReason);
        return IntentResult.Done;
    }

    /// <summary>What a stone sells for: the seller's price while his stall is open, the usual
    /// price otherwise.</summary>
    public int StoneSellPrice(ElementType type) => Shop?.SellingStones == true
        ? Party.Progression.SellerStoneSellPrice(type) : Party.Progression.StoneSellPrice(type);

    /// <summary>
    /// The price is read when the intent runs, so it follows whether the seller's stall is open at
    /// that moment.
    /// </summary>
    public IntentResult SellStone(ElementType type) =>
        Journal.Intent(nameof(SellStone), () => Party.SellStone(type, StoneSellPrice(type)), type);

    /// <summary>Tester access: make the stone seller turn up today, when the run is in
    /// placement.</summary>
    public void DevSummonSeller() => Journal.Call(nameof(DevSummonSeller), () => SellerHere = Phase == RunPhase.Placement);

    /// <summary>15% a day, plus the start's extra visitor chance.</summary>
    void RollSeller() => SellerHere = random.Seller.Chance(RoguelikeRun.StoneChancePercent + Start.VisitorChancePercent);

    /// <summary>He leaves, and his stall shuts with him.</summary>
    void SellerLeaves()
    {
        // Both steps belong together, so the stall never stays open after the seller has gone.
        SellerHere = false;
        Shop.CloseStones();
    }

    /// <summary>The refusal when the slots don't cover one piece's price.</summary>
    public static string ShortReason(int price) => $"Needs at least {price} stones.";

    /// <summary>Which level the visit waits on, when it waits on one.</summary>
    public int? LureDepth { get; private set; }

    /// <summary>Which side dish a buying visitor is after, when they are one.</summary>
    public StoneWare? VisitorWare { get; private set; }

    /// <summary>The type in one of the visitor's slots, with as many as were put down and are
    /// still held. Null for an empty slot.</summary>
    public (ElementType Type, int Count)? StoneSlot(int slot)
    {
        if (slot < 0 || slot >= stoneSlots.Length || stoneSlots[slot] is not { } put) return null;
        // The count is clamped to what the keeper still holds, since stones can be spent or sold
        // after being put down. Example: 5 put down with 3 held shows 3. A slot whose stones are
        // all gone reads as empty.
        var held = Math.Min(put.Count, Party.StonesOf(put.Type));
        return held > 0 ? (put.Type, held) : null;
    }

    /// <summary>How many stones are offered across the visitor's slots.</summary>
    public int StoneSlotTotal => Enumerable.Range(0, stoneSlots.Length).Sum(i => StoneSlot(i)?.Count ?? 0);

    /// <summary>What one piece costs this buyer, and how many whole pieces the slots pay
    /// for.</summary>
    public int StonePrice => Visitor is { Accepts: EventAccepts.Stones } ? RunRules.WarePrice(VisitorWare ?? StoneWare.RareCandy) : 0;
    /// <summary>
    /// Whole pieces only, capped by what the visitor's outcomes allow at the current HP. Example: 7
    /// stones at price 3 give 2 pieces, with the leftover stone unspent. A price of 0 or less means
    /// nobody here buys with stones.
    /// </summary>
    public int StoneUnits => StonePrice <= 0 ? 0 : Math.Min(StoneSlotTotal / StonePrice, RunRules.MaxStoneUnits(Visitor!.Outcomes, Hp));

    /// <summary>Drop stones off in one of the visitor's slots, one slot per type. Refused, with
    /// the reason, when nobody here takes stones, the slot doesn't exist, another slot holds
    /// that type, or the keeper doesn't hold that many.</summary>
    public IntentResult PutStones(int slot, ElementType type, int count) => Journal.Intent(nameof(PutStones), () =>
    {
        var refused = CanPutStones(slot, type, count);
        if (refused.Ok) stoneSlots[slot] = (type, count);
        return refused;
    }, slot, type, count);

    /// <summary>Why putting these stones down would be refused — <see cref="PutStones"/>'s
    /// guard, asked on its own.</summary>
    public IntentResult CanPutStones(int slot, ElementType type, int count)
    {
        if (Phase != RunPhase.Placement) return Wrong();
        if (Visitor is null) return IntentResult.Refused(NoVisitorReason);
        if (Visitor.Accepts != EventAccepts.Stones) return IntentResult.Refused(NotStonesReason);
        // The visitor has StoneSlotCount slots, the length of stoneSlots.
        if (slot < 0 || slot >= StoneSlotCount) return IntentResult.Refused(NoSuchSlotReason);
        // The check goes through StoneSlot, so a slot whose stones have all been spent no longer
        // blocks its type elsewhere. Re-putting the same type into its own slot is allowed.
        if (Enumerable.Range(0, StoneSlotCount).Any(i => i != slot && StoneSlot(i) is { Type: var t } && t == type)) return IntentResult.Refused(SlotTakenTypeReason);
        return count < 1 || count > Party.StonesOf(type) ? IntentResult.Refused(NotEnoughHeldReason) : IntentResult.Done;
    }

    public IntentResult TakeStonesBack(int slot) => Journal.Intent(nameof(TakeStonesBack), () =>
    {
        if (slot < 0 || slot >= StoneSlotCount) return IntentResult.Refused(NoSuchSlotReason);
        // Clearing a slot needs no phase or visitor check, and clearing an empty slot still
        // succeeds.
        stoneSlots[slot] = null;
        return IntentResult.Done;
    }, slot);

    /// <summary>Takes every slot's stones back.</summary>
    public void ClearStoneSlots() => Journal.Call(nameof(ClearStoneSlots), ClearSlots);

    void ClearSlots() => Array.Clear(stoneSlots);

    /// <summary>Whether the slots cover at least one whole piece; if not, the refusal names the
    /// price.</summary>
    public IntentResult CanPayStoneSlots() => Check(EventAccepts.Stones,
        StoneUnits >= 1 ? IntentResult.Done : IntentResult.Refused(ShortReason(StonePrice)));
    public IntentResult PayStoneSlots(out EventReport report)
    {
        // As in BuyStone, the report goes through a local because the out parameter can't be
        // captured.
        EventReport got = null!;
        var result = Journal.Intent(nameof(PayStoneSlots), () => Use(CanPayStoneSlots(), () => { }, out got));
        report = got;
        return result;
    }

    /// <summary>Takes what the slots pay for, slot by slot, and applies the visitor's outcomes
    /// once per piece — an HP lump in one go.</summary>
    void PayFromSlots(EventSpec spec, List<EventEffect> effects)
    {
        // The piece count is read once, before any stones are spent. StoneUnits would shrink as
        // the slots empty.
        var units = StoneUnits;
        var owed = units * StonePrice;
        var slots = Enumerable.Range(0, StoneSlotCount).Select(StoneSlot).ToArray();
        foreach (var slot in slots.OfType<(ElementType Type, int Count)>())
        {
            // Every slot listed here holds at least one stone, because StoneSlot returns null for
            // empty slots. The loop stops as soon as the cost is covered, so later slots keep
            // their stones. Example: price 3 with slots of 4 and 5 stones gives 3 pieces and 9
            // owed; 4 are taken from the first slot and 5 from the second.
            if (owed <= 0 || slot.Count == 0) break;
            // Never takes more than the slot shows as held, so SpendStones is not asked for stones
            // the keeper lacks.
            var taken = Math.Min(slot.Count, owed);
            Party.SpendStones(slot.Type, taken);
            effects.Add(new StonesSpent(slot.Type, taken));
            owed -= taken;
        }
        // A single HP outcome is scaled once instead of applied per piece. Example: a lump of 10
        // bought 3 times applies one outcome of 30. Any other outcome list runs once per piece.
        if (spec.Outcomes is [HpOutcome lump])
            ApplyOutcomes([new HpOutcome(lump.Amount * units)], effects);
        else for (var i = 0; i < units; i++) ApplyOutcomes(spec.Outcomes, effects);
    }

    /// <summary>Battles won in a row.</summary>
    public int WinStreak { get; private set; }

    /// <summary>Battles won in a row from the late act on.</summary>
    public int LateWinStreak { get; private set; }

    /// <summary>The type that has dealt the most damage over the last few battles.</summary>
    public ElementType? TopDamageType => recentDamage.SelectMany(b => b).GroupBy(p => p.Key)
        .ToDictionary(g => g.Key, g => g.Sum(p => p.Value))
        .Where(p => p.Value > 0).OrderByDescending(p => p.Value).ThenBy(p => p.Key)
        .Select(p => (ElementType?)p.Key).FirstOrDefault();

    internal StreakCounter? StreakCounterNow(NodeKind kind)
    {
        var chance = RunRules.StreakCounterChancePercent(kind, Act, WinStreak);
        // A counter appears only when the rules give a chance and some type has dealt damage.
        return chance > 0 && TopDamageType is { } type ? new StreakCounter(chance, type) : null;
    }

    void RecordStreak(BattleOutcome outcome, IReadOnlyList<FighterStats> fighters)
    {
        WinStreak = outcome == BattleOutcome.Win ? WinStreak + 1 : 0;
        // Any loss, and any win before the late act, resets this streak to 0.
        LateWinStreak = outcome == BattleOutcome.Win && Act >= LateStreakAct ? LateWinStreak + 1 : 0;
        var byType = new Dictionary<ElementType, int>();
        foreach (var f in fighters.Where(f => f.Dealt > 0))
        {
            var species = catalog.BySimId(f.SpeciesId);
            // A dual-type unit credits its full damage to both types. Distinct keeps a unit whose
            // two types match from being counted twice.
            foreach (var t in new[] { (ElementType?)species.Type1, species.Type2 }.OfType<ElementType>().Distinct())
                byType[t] = byType.GetValueOrDefault(t) + f.Dealt;
        }
        recentDamage.Add(byType);
        // Only the last three battles are kept, so older damage stops counting toward the top
        // type.
        if (recentDamage.Count > StreakDamageBattles) recentDamage.RemoveAt(0);
    }
}
