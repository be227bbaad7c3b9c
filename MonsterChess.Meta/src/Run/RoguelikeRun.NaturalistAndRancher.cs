using System.Text.Json.Nodes;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

public sealed partial class RoguelikeRun : IRunMode
{
    public IntentResult CanMoveItem(Hex from, Hex to)
    {
        // Moves are allowed on the map and during placement only; every other phase gets the
        // generic refusal.
        if (Phase != RunPhase.OnMap && Phase != RunPhase.Placement) return Wrong();
        if (!boardItems.Any(i => i.At == from)) return IntentResult.Refused(NothingHereReason);
        if (!BoardGeometry.IsInside(to)) return IntentResult.Refused(OffBoardReason);
        // The pile is whatever stands there: one or two potions carry, and a monster
        // is always alone. Testing it as potions on both sides is what lets a monster
        // be dropped onto a pile and refused.
        bool potions = boardItems.Where(i => i.At == from).All(i => i is PotionItem);
        // A move onto its own hex is never refused, so it passes as a no-op. A potion pile may
        // join other potions, but any monster on either side blocks the move.
        return to != from && boardItems.Any(i => i.At == to && (!potions || i is not PotionItem))
            ? IntentResult.Refused(HexTakenReason)
            : IntentResult.Done;
    }

    public IntentResult MoveItem(Hex from, Hex to) => Journal.Intent(
        nameof(MoveItem), () => MoveItemCore(from, to), from, to);

    private IntentResult MoveItemCore(Hex from, Hex to)
    {
        IntentResult check = CanMoveItem(from, to);
        if (check.Ok)
            // Every item on the source hex moves with the pile.
            for (int i = 0; i < boardItems.Count; i++)
                if (boardItems[i].At == from) boardItems[i] = boardItems[i] with { At = to };
        return check;
    }

    /// <summary>Drops a potion on the free hex nearest the board's first hex, for the
    /// developer's suite, so tests never depend on a pickup rate.</summary>
    public PotionItem DevDropPotion() => Journal.Call(
        nameof(DevDropPotion), () => (PotionItem)Place(new PotionItem(BoardGeometry.AllHexes[0], 0)));

    private BoardItem? Place(BoardItem item)
    {
        // This picks the free hex nearest the item's requested hex, breaking ties by board index
        // so the same board always gives the same hex. It comes back null only when every hex
        // holds an item.
        Hex? home = BoardGeometry.AllHexes
            .Where(h => boardItems.All(i => i.At != h))
            .OrderBy(h => Hex.Distance(h, item.At))
            .ThenBy(BoardGeometry.IndexOf)
            .Cast<Hex?>()
            .FirstOrDefault();
        if (home is not Hex at) return null;
        var placed = item with { At = at };
        boardItems.Add(placed);
        return placed;
    }

    /// <summary>Forces the next field's growth, for the developer's suite.
    /// The application and outcome still arrive through the same roll.</summary>
    public void DevForceGrowth() => Journal.Call(
        nameof(DevForceGrowth), () => growthForced = Phase == RunPhase.Placement);

    /// <summary>Next field is a wild herd for the developer's suite. This seals
    /// nothing: the same Encounter-coming-into-existence is what the generator
    /// makes when a wild node rolls a herd at Act 20 or above.</summary>
    public void DevForceHerd() => Journal.Call(nameof(DevForceHerd), () =>
    {
        if (Phase != RunPhase.Placement || CurrentNode is not { Kind: NodeKind.Wild } here) return;
        nodeEncounters.Remove(here.Id);
        herdForced = true;
        // The cached encounter for this node was removed above, so EncounterAt builds it again.
        // The flag is then read by the herd roll inside it.
        Encounter = EncounterAt(here, Depth - 1);
        // The flag is cleared again in case the build never rolled a herd, so the force can't leak
        // into a later node.
        herdForced = false;
        BuildEnemy();
    });

    /// <summary>One field's growth draw, true roughly a third of the time on wild
    /// nodes from Act 20, or always once forced. A forced growth is used up by the draw.</summary>
    private TeamBGrowth? RollGrowth(ulong seed)
    {
        // The flag is read and cleared before any roll, so a forced growth is spent on this draw
        // whether or not a growth follows.
        bool forced = growthForced;
        growthForced = false;
        bool due = forced ||
            CurrentNode?.Kind == NodeKind.Wild && Act >= 20 && random.Growth(seed).Chance(33);
        return due ? new(generator.Grown(Encounter!, Act, EnemyMatch), RunRules.GrowthPercents) : null;
    }

    private bool RollHerd(MapNode node)
    {
        // Same one-shot pattern as growth. A forced herd is consumed by the first herd roll that
        // sees it.
        bool forced = herdForced;
        herdForced = false;
        // Wild because a herd is creatures moving together — a building never becomes one.
        return forced || node.Kind == NodeKind.Wild && Act >= 20 &&
            random.Herd(Act, node.Id).Chance(RunRules.HerdChancePercent(Act));
    }

    public static string NaturalistShortReason(int stones, int tms) =>
        $"Needs {stones} stones and {tms} TMs.";

    /// <summary>Whether the Naturalist stands at the node you are at — a deal you
    /// can see and refuse.</summary>
    public bool NaturalistHere { get; private set; }

    /// <summary>
    /// The 15% base chance is raised by the run's start visitor bonus. The Naturalist only appears
    /// on wild, elite and mimic nodes.
    /// </summary>
    private void RollNaturalist() => NaturalistHere = Mode.HasNaturalist &&
        CurrentNode!.Kind is NodeKind.Wild or NodeKind.Elite or NodeKind.Mimic &&
        random.Naturalist.Chance(15 + Start.VisitorChancePercent);

    private void NaturalistLeaves() => NaturalistHere = false;

    public IntentResult CanTakeNaturalistDeal(int gain)
    {
        if (Phase != RunPhase.Placement) return Wrong();
        if (!NaturalistHere) return IntentResult.Refused(NoNaturalistReason);
        // Nothing new since his last visit is no deal.
        if (gain <= 0) return IntentResult.Refused(NothingNewReason);
        // He takes five stones and five TMs, and both are written in full — a
        // number with no visible unit beside it is how a price throws someone in a
        // way they weren't expecting.
        int stones = Enum.GetValues<ElementType>().Sum(Party.StonesOf);
        if (stones < 5 || Party.InventoryTms.Count < 5) return IntentResult.Refused(NaturalistShortReason(5, 5));
        return IntentResult.Done;
    }

    public IntentResult TakeNaturalistDeal(int gain, out EventReport? report)
    {
        EventReport? got = null;
        // An out parameter can't be captured by the lambda, so the report goes through a local and
        // is copied out after the journal runs the intent.
        var result = Journal.Intent(nameof(TakeNaturalistDeal), () => TakeNaturalistDealCore(gain, out got), gain);
        report = got;
        return result;
    }

    private IntentResult TakeNaturalistDealCore(int gain, out EventReport? report)
    {
        report = null;
        IntentResult check = CanTakeNaturalistDeal(gain);
        if (!check.Ok) return check;
        var effects = new List<EventEffect>();
        TakeNaturalistPrice(effects);
        effects.Add(new NaturalistPaid(gain));
        // The price has already been taken above, so the gain is only credited after a full
        // payment.
        BpEarned += gain;
        // Taking the deal sends him away, so the same visit can't be paid twice.
        NaturalistHere = false;
        report = new EventReport("naturalist", effects);
        return IntentResult.Done;
    }

    /// <summary>Five stones, any mix, each drawn at random weighted by how many of
    /// each element are held, and five TMs drawn from the inventory. Stones are
    /// reported once per element, in element order.</summary>
    private void TakeNaturalistPrice(List<EventEffect> effects)
    {
        DeterministicRandom pricing = random.Naturalist;
        var spent = new Dictionary<ElementType, int>();
        for (int i = 0; i < 5; i++)
        {
            // The held elements are rebuilt on every draw because a spent stone can empty an
            // element. The check has already required at least five stones, so the list is never
            // empty here.
            ElementType[] held = Enum.GetValues<ElementType>().Where(t => Party.StonesOf(t) > 0).ToArray();
            int pick = pricing.NextInt(held.Sum(Party.StonesOf));
            // This is a weighted pick. With 2 Fire and 3 Water, a draw of 3 subtracts 2 (leaving
            // 1), then 3 (leaving -2), so it lands on Water. Draws 0–1 give Fire and 2–4 give
            // Water.
            ElementType type = held.First(t => (pick -= Party.StonesOf(t)) < 0);
            Party.SpendStones(type, 1);
            spent[type] = spent.GetValueOrDefault(type) + 1;
        }
        // Stones are reported grouped and sorted by element, not in draw order, so one deal always
        // reports the same way.
        foreach ((ElementType type, int count) in spent.OrderBy(t => t.Key))
            effects.Add(new StonesSpent(type, count));
        // Each of the five draws takes from the inventory as it stands just then,
        // so a TM already taken is never named.
        for (int i = 0; i < 5; i++)
        {
            // The check required at least five TMs, and each take removes one, so the count never
            // reaches zero inside this loop.
            string moveId = Party.InventoryTms[pricing.NextInt(Party.InventoryTms.Count)];
            RequireGrantAccepted(Party.TakeTm(moveId));
            effects.Add(new TmTaken(moveId));
        }
    }

    /// <summary>Summons the Naturalist at the node the run is at, for the developer's
    /// suite. It opens the same deal the roll would, so the take checks everything
    /// the real one does.</summary>
    public void DevSummonNaturalist() => Journal.Call(
        nameof(DevSummonNaturalist), () => NaturalistHere = Phase == RunPhase.Placement);

    /// <summary>Whether the Rancher stands at the node you are at — a deal you can
    /// see and refuse, from Act 20.</summary>
    public bool RancherHere { get; private set; }

    private bool RancherBelongsHere => Mode.HasRancher && Act >= 20;

    public int RancherSacrifices(int monsterId)
    {
        OwnedMonster? at = Party.Find(monsterId);
        // The monster being kept is not a sacrifice, so the count drops by one. An unknown id
        // gives 0, which the deal treats as no herd.
        return at == null ? 0 : Party.CountSpecies(at.SpeciesId) - 1;
    }

    /// <summary>Vigor, in permille, the herd adds if this monster is the one kept:
    /// `min(200, 40 × the herd past this monster)`.</summary>
    public int RancherPermille(int monsterId) =>
        Math.Min(200, RancherSacrifices(monsterId) * 40);

    /// <summary>Gold the Rancher asks for the same deal: nothing below two
    /// sacrifices, else 150 plus a per-sacrifice rate that depends on the Act.</summary>
    public int RancherGold(int monsterId)
    {
        int sacrifices = RancherSacrifices(monsterId);
        // For example, 3 sacrifices at a rate of 20 cost 150 + 60 = 210 gold. One sacrifice or
        // none costs 0, but CanRanch refuses those anyway.
        return sacrifices < 2 ? 0 : 150 + RunRules.RancherGoldPerSacrifice(Act) * sacrifices;
    }

    public IntentResult CanRanch(int monsterId)
    {
        if (Phase != RunPhase.Placement) return Wrong();
        if (!RancherHere) return IntentResult.Refused(NoRancherReason);
        if (RancherSacrifices(monsterId) < 2)
            return IntentResult.Refused(NoHerdReason);
        return Party.Gold < RancherGold(monsterId) ? IntentResult.Refused("Not enough gold.") : IntentResult.Done;
    }

    /// <summary>Takes the Rancher's deal: the party pays the gold, the monster's Herd
    /// grows by 40‰ per other of its species, capped at 200‰, and the rest of the herd
    /// is sacrificed. The gold is paid before the sacrifice, because the price reads
    /// the herd's count.</summary>
    public IntentResult Ranch(int monsterId) => Journal.Intent(nameof(Ranch), () => RanchCore(monsterId), monsterId);

    private IntentResult RanchCore(int monsterId)
    {
        IntentResult check = CanRanch(monsterId);
        if (!check.Ok) return check;
        // Gold is paid first, and the Herd bonus is read next, because both depend on the species
        // count that SacrificeHerd is about to shrink.
        IntentResult paid = Party.TrySpendGold(RancherGold(monsterId));
        if (!paid.Ok) return paid;
        // Find can't be null here: CanRanch only passes when the monster counts at least two
        // sacrifices, which needs it to be found.
        Party.Find(monsterId)!.AddHerd(RancherPermille(monsterId));
        return Party.SacrificeHerd(monsterId);
    }

    /// <summary>The developer's suite summons the Rancher at the node the run is at —
    /// how the dialogue is driven repeatedly without a million steps to his node.
    /// Opens the same deal the roll would.</summary>
    public void DevSummonRancher() => Journal.Call(
        nameof(DevSummonRancher), () => RancherHere = Phase == RunPhase.Placement);

    /// <summary>Rolls whether the Rancher stands at this node.</summary>
    private void RollRancher() => RancherHere = RancherBelongsHere && random.Rancher.Chance(15 + Start.VisitorChancePercent);

    /// <summary>The run's state as one JSON object for the save file.</summary>
    internal JsonObject WriteSnapshot()
    {
        // This local shadows the random field, so the streams are read through `this.random`.
        JsonObject random = new();
        foreach ((string name, DeterministicRandom stream) in this.random.Lasting())
            random[name] = SaveJson.Words(stream);

        JsonObject snapshot = new()
        {
            ["phase"] = Phase.ToString(),
            ["hp"] = Hp,
            ["act"] = Act,
            ["depth"] = Depth,
            ["starter"] = StarterId,
            ["node"] = CurrentNode?.Id,
            ["visited"] = SaveJson.Ints(visited),
            ["map"] = WriteMap(Map),
            ["encounters"] = new JsonArray(nodeEncounters.OrderBy(p => p.Key).Select(p => WriteEncounter(p.Value, p.Key)).ToArray()),
            ["encounter"] = Encounter == null ? null : WriteEncounter(Encounter, CurrentNode?.Id ?? -1),
            ["coachForced"] = coachForced,
            ["seller"] = SellerHere,
            ["tmSeller"] = TmSellerHere,
            ["tutor"] = TutorHere,
            // Offers only for monsters still in the party.
            ["tutorOffers"] = new JsonArray(tutorOffers.Where(p => Party.Find(p.Key) != null).OrderBy(p => p.Key)
                .Select(p => new JsonArray(p.Key, SaveJson.Strings(p.Value.Moves), p.Value.SpeciesId)).ToArray()),
            ["collectorHere"] = CollectorHere,
            ["collectorOffer"] = WriteDeal(CollectorOffer),
            ["collectorDeal"] = WriteDeal(CollectorDealOpen),
            ["collectorLastAsk"] = lastCollectorAsk,
            ["naturalist"] = NaturalistHere,
            ["benchSeller"] = BenchSellerHere,
            ["rancher"] = RancherHere,
            ["trader"] = TraderHere,
            ["visitor"] = Visitor?.Id,
            ["visitorSpecies"] = VisitorSpecies,
            ["visitorWare"] = VisitorWare?.ToString(),
            ["stoneSlots"] = new JsonArray(stoneSlots.Select(s => s is { } put ? new JsonArray(put.Type.ToString(), put.Count) : null).ToArray()),
            ["seen"] = SaveJson.Strings(seenEvents.Order(StringComparer.Ordinal)),
            ["amulets"] = new JsonArray(amuletOrder.Select(id => (JsonNode)new JsonArray(id, amuletCounts[id])).ToArray()),
            ["items"] = new JsonArray(boardItems.Select(i => OfferJson.Write(i, Mode)).ToArray()),
            ["offers"] = Offers == null ? null : new JsonArray(Offers.Select(o => OfferJson.Write(o, Mode)).ToArray()),
            ["pickEndsAct"] = pickEndsAct,
            ["restockAfterPicks"] = restockAfterPicks,
            ["stoneRolled"] = stoneRolledAtNode,
            ["random"] = random,
            ["party"] = Party.WriteSnapshot(),
            ["shop"] = Shop?.WriteSnapshot(),
            ["mode"] = Extension.WriteSnapshot(),
            ["winStreak"] = WinStreak,
            ["lateWinStreak"] = LateWinStreak,
            ["recentDamage"] = WriteRecentDamage(),
            ["lure"] = LureDepth,
            ["earlyMythical"] = Mythicals.EarlySeen,
            ["tank"] = WriteTank(),
            ["tankCounterBattles"] = TankCounterBattles,
            ["damage"] = WriteDamage(),
            ["damageCounterBattles"] = DamageCounterBattles,
            ["start"] = new JsonArray(Start.VigorPermille, Start.InterestCap, Start.VisitorChancePercent, Start.StoneDropChancePercent),
            ["bp"] = BpEarned,
            ["mimicFormation"] = LastBattleFormation == null ? null : new JsonArray(LastBattleFormation.Select(u => WriteMimicUnit(u)).ToArray()),
            ["enemyMatch"] = EnemyMatch == null ? null : WriteMatch(EnemyMatch),
        };
        return snapshot;
    }
}
