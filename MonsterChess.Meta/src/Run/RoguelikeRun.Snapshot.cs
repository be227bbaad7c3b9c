/*
 * Restores a fresh roguelike run from a saved JSON object, and writes the map and encounter boards
 * into the same save format. ReadSnapshot loads the random streams and party first, then the map,
 * position, encounters, amulets, enemy, visitors, offers and shop, and sets Phase only at the very
 * end. Most malformed entries are dropped, clamped or replaced with defaults. Only a missing
 * phase, an empty party after the starter choice, or a placement or battle save with no node make
 * it return a reason. Forfeit settles the current battle as a loss.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Saves;
using MonsterChess.Meta.Upgrades;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using System.Text.Json.Nodes;

namespace MonsterChess.Meta.Run;

public sealed partial class RoguelikeRun : IRunMode
{
    /// <summary>Restores a fresh run from a save. Returns why the save can't be used, or null.</summary>
    internal string? ReadSnapshot(JsonObject state)
    {
        // Collections such as visited, amuletCounts, seenEvents and boardItems are appended to
        // rather than cleared, so the restore is correct only on an untouched run.
        if (Journal.Entries.Count > 0 || Phase != RunPhase.ChoosingStarter)
            throw new InvalidOperationException("Only a fresh run takes a snapshot.");
        // The parsed phase is held locally until the end, so Phase stays ChoosingStarter while the
        // rest is read.
        if (SaveJson.Enum<RunPhase>(SaveJson.Str(state, "phase")) is not RunPhase phase)
            return "The save has no phase.";

        // Every saved id goes through this resolver, and unknown ids come back as null and are
        // skipped below.
        var ids = new SaveIds(catalog, Party.TmLibrary, amuletPool, events);
        // If the save has no "random" object, every stream keeps its current state.
        if (SaveJson.Obj(state, "random") is JsonObject streams)
        {
            foreach (var (name, stream) in random.Lasting())
                SaveJson.Load(stream, streams[name]);
        }
        if (SaveJson.Obj(state, "party") is JsonObject partyState)
            Party.ReadSnapshot(partyState, ids);

        // Vigor and interest cap need at least two entries, and the visitor and stone chances need
        // at least four. For example, [500, 3, 10] gives vigor 500 and cap 3, ignores 10, and
        // leaves both chances at 0.
        var start = SaveJson.Arr(state, "start");
        Start = start == null || start.Count < 2
            ? RunStart.None
            : RunStart.None with
            {
                VigorPermille = SaveJson.Int(start[0], 0),
                InterestCap = SaveJson.Int(start[1], 0),
                VisitorChancePercent = start.Count >= 4 ? SaveJson.Int(start[2], 0) : 0,
                StoneDropChancePercent = start.Count >= 4 ? SaveJson.Int(start[3], 0) : 0,
            };
        // Copies the vigor onto the party so the party and Start agree.
        Party.VigorPermille = Start.VigorPermille;
        BpEarned = SaveJson.Int(state, "bp", 0);

        // Units that cannot be read are dropped, and an empty or missing array leaves null.
        var formation = SaveJson.Arr(state, "mimicFormation");
        LastBattleFormation = formation != null && formation.Count > 0
            ? formation.OfType<JsonObject>().Select(u => ReadMimicUnit(u, ids)).OfType<MimicUnit>().ToArray()
            : null;

        // A save past the starter choice with no monsters left cannot continue.
        if (phase != RunPhase.ChoosingStarter && Party.Monsters.Count == 0)
            return NothingLeftReason;

        // Hp defaults to 20 and is never below 0; act is at least 1 and depth at least 0.
        Hp = Math.Max(0, SaveJson.Int(state, "hp", 20));
        Act = Math.Max(1, SaveJson.Int(state, "act", 1));
        Depth = Math.Max(0, SaveJson.Int(state, "depth", 0));
        StarterId = ids.Species(state["starter"]);
        // A saved map for a different act is rejected. The regenerated map then draws from the
        // random stream restored above, which is why the streams are loaded first.
        Map = ReadMap(SaveJson.Obj(state, "map")) ?? MapGenerator.Generate(Act, Mode.MapShapeFor(Act), random.Map(Act));
        // A node id that is missing, not an integer, or outside the map leaves CurrentNode null.
        CurrentNode = state["node"] is JsonValue nodeValue && nodeValue.TryGetValue(out int nodeId) && nodeId >= 0 && nodeId < Map.Nodes.Count
            ? Map.Node(nodeId)
            : null;
        // Visited ids that fall outside this map are dropped.
        visited.AddRange(SaveJson.Ints(SaveJson.Arr(state, "visited")).Where(id => id >= 0 && id < Map.Nodes.Count));
        // A missing or non-integer lure gives null, and a negative one is clamped to 0.
        LureDepth = state["lure"] is JsonValue lure && lure.TryGetValue(out int lureDepth) ? Math.Max(0, lureDepth) : null;
        Mythicals.EarlySeen = SaveJson.Bool(state, "earlyMythical");

        foreach (var saved in SaveJson.Arr(state, "encounters").OfType<JsonObject>())
        {
            int at = SaveJson.Int(saved, "node", -1);
            // A later entry for the same node overwrites an earlier one.
            if (at >= 0 && at < Map.Nodes.Count && ReadEncounter(saved, ids) is Encounter encounter)
                nodeEncounters[at] = Shown(encounter);
        }
        ReadTank(state);
        ReadDamage(state);

        // Each amulet is a [id, count] pair; unknown ids, counts of zero or less and repeated ids
        // are skipped, and the first pair kept sets the amulet's order.
        foreach (var pair in SaveJson.Arr(state, "amulets").OfType<JsonArray>())
        {
            if (pair.Count != 2)
                continue;
            string? amuletId = ids.Amulet(SaveJson.Str(pair[0]));
            int count = SaveJson.Int(pair[1], 0);
            if (amuletId != null && count > 0 && !amuletCounts.ContainsKey(amuletId))
            {
                amuletOrder.Add(amuletId);
                amuletCounts[amuletId] = count;
            }
        }

        if (phase is RunPhase.Placement or RunPhase.Battle)
        {
            if (CurrentNode == null)
                return "The save stands on no node.";
            Encounter? shown = SaveJson.Obj(state, "encounter") is JsonObject savedEncounter && ReadEncounter(savedEncounter, ids) is Encounter read
                ? Shown(read)
                : null;
            // Without a readable saved encounter, it is rebuilt from depth minus one, floored at
            // 0: depth 3 uses 2, and depth 0 uses 0.
            Encounter = shown ?? EncounterAt(CurrentNode, Math.Max(0, Depth - 1));
            if (CurrentNode.Kind == NodeKind.Mimic)
            {
                BuildEnemy();
            }
            else
            {
                // An "enemyMatch" key that is present but not an array is still passed on, as
                // null.
                EnemyMatch = state.ContainsKey("enemyMatch") ? ReadMatch(state["enemyMatch"] as JsonArray) : MatchFor(Encounter);
                Enemy = generator.Build(Encounter, Act, EnemyMatch);
            }
        }

        ReadStreak(state);
        coachForced = SaveJson.Bool(state, "coachForced");
        SellerHere = SaveJson.Bool(state, "seller");
        TmSellerHere = SaveJson.Bool(state, "tmSeller");
        // The tutor only exists during placement, and the offer loop below depends on this value.
        TutorHere = phase == RunPhase.Placement && SaveJson.Bool(state, "tutor");

        tutorOffers.Clear();
        foreach (var draw in SaveJson.Arr(state, "tutorOffers").OfType<JsonArray>())
        {
            // Each draw is [owner id, moves, species id]. A missing species entry defaults to the
            // owner's current species, so only an explicit mismatch drops the draw.
            var owner = Party.Find(SaveJson.Int(draw.ElementAtOrDefault(0), -1));
            if (!TutorHere || owner == null || SaveJson.Int(draw.ElementAtOrDefault(2), owner.SpeciesId) != owner.SpeciesId)
                continue;
            // Moves are filtered to known spells the species can learn and capped at
            // TutorOfferCount. A draw left with no moves is dropped.
            string[] moves = draw.ElementAtOrDefault(1) is JsonArray offered
                ? SaveJson.Strings(offered)
                    .Where(id => Party.Catalog.Spells.ContainsKey(id) && Party.Catalog.CanLearn(owner.SpeciesId, id))
                    .Take(TutorOfferCount)
                    .ToArray()
                : Array.Empty<string>();
            if (moves.Length != 0)
                tutorOffers[owner.Id] = new TutorDraw(owner.SpeciesId, moves);
        }

        CollectorDealOpen = ReadDeal(state["collectorDeal"], ids);
        CollectorOffer = phase == RunPhase.Placement ? ReadDeal(state["collectorOffer"], ids) : null;
        // The collector stays only during placement, and only while either an offer or an open
        // deal survived reading.
        CollectorHere = phase == RunPhase.Placement && SaveJson.Bool(state, "collectorHere") && (CollectorOffer != null || CollectorDealOpen != null);
        lastCollectorAsk = ids.Species(state["collectorLastAsk"]);
        NaturalistHere = phase == RunPhase.Placement && SaveJson.Bool(state, "naturalist");
        BenchSellerHere = phase == RunPhase.Placement && SaveJson.Bool(state, "benchSeller") && BenchSellerBelongsHere;
        RancherHere = phase == RunPhase.Placement && SaveJson.Bool(state, "rancher") && RancherBelongsHere;
        DayCareHere = phase == RunPhase.Placement && DayCareBelongsHere;
        TraderHere = SaveJson.Bool(state, "trader");

        Visitor = phase == RunPhase.Placement ? ids.Event(SaveJson.Str(state, "visitor")) : null;
        VisitorSpecies = Visitor is { IsStray: true } ? ids.Species(state["visitorSpecies"]) : null;
        // A stray visitor without a resolvable species is discarded.
        if (Visitor is { IsStray: true } && VisitorSpecies == null)
            Visitor = null;
        // A ware is kept only when the visitor has exactly one outcome and it is a WareOutcome. An
        // unreadable ware, or one with no item, falls back to RareCandy.
        VisitorWare = Visitor?.Outcomes is { Count: 1 } outcomes && outcomes[0] is WareOutcome
            ? (SaveJson.Enum<StoneWare>(SaveJson.Str(state, "visitorWare")) is StoneWare ware
               && (ware == StoneWare.RareCandy || Extension.WareItem(ware) != null)
                ? ware
                : StoneWare.RareCandy)
            : null;
        // Stones put down in the visitor's slots, [type, count] each, null for an empty slot.
        for (var i = 0; i < StoneSlotCount; i++)
            stoneSlots[i] = SaveJson.Arr(state, "stoneSlots").ElementAtOrDefault(i) is JsonArray put
                && SaveJson.Enum<ElementType>(SaveJson.Str(put.ElementAtOrDefault(0))) is ElementType type
                ? (type, SaveJson.Int(put.ElementAtOrDefault(1))) : null;

        foreach (string seen in SaveJson.Strings(SaveJson.Arr(state, "seen")))
        {
            if (ids.Event(seen) is EventSpec spec)
                seenEvents.Add(spec.Id);
        }

        // A tile holds one item, except that potions may share one.
        foreach (var entry in SaveJson.Arr(state, "items"))
        {
            var item = OfferJson.ReadItem(entry, ids, Mode);
            // An item is kept if nothing already sits on its tile, or if it and every earlier item
            // there are potions. A potion followed by another potion keeps both; a second
            // non-potion on the tile is dropped.
            if (item != null && boardItems.All(i => i.At != item.At || i is PotionItem && item is PotionItem))
                boardItems.Add(item);
        }

        // Offers are restored only while picking.
        if (phase == RunPhase.Picking)
            Offers = SaveJson.Arr(state, "offers").Select(o => OfferJson.ReadOffer(o, ids, Mode)).OfType<Offer>().ToArray();
        pickEndsAct = SaveJson.Bool(state, "pickEndsAct");
        restockAfterPicks = SaveJson.Bool(state, "restockAfterPicks");
        stoneRolledAtNode = SaveJson.Bool(state, "stoneRolled");

        if (phase != RunPhase.ChoosingStarter)
        {
            var shopState = SaveJson.Obj(state, "shop");
            // A saved shop state restores the shop with its seller streams; otherwise a new shop
            // is stocked for the current act.
            Shop = shopState != null
                ? new Shop(offers, Party, random.Shop, Mode, Journal, shopState, ids, random.Seller, random.TmSeller)
                : new Shop(offers, Party, Act, random.Shop, Mode, Journal);
        }
        // Setting Phase last keeps the fresh-run guard valid for the whole read.
        Phase = phase;
        if (SaveJson.Obj(state, "mode") is JsonObject modeState)
            Extension.ReadSnapshot(modeState);
        return null;
    }

    /// <summary>
    /// The forfeit is routed through the journal under the name "Forfeit".
    /// </summary>
    internal BattleReport? Forfeit() => Journal.Call("Forfeit", () => ForfeitCore());

    private BattleReport? ForfeitCore()
    {
        // Only a battle that has not yet been built can be forfeited.
        if (Phase != RunPhase.Battle || pending != null)
            throw new InvalidOperationException($"No left battle to forfeit in phase {Phase}.");

        // An empty board, or a battle that cannot be built, returns the run to placement with no
        // report.
        pending = Party.Board.Count == 0 ? null : PartyBattle.TryBuild(Party, Enemy, 0, out IntentResult _, Amulets, null, 1, null);
        if (pending == null)
        {
            Phase = RunPhase.Placement;
            return null;
        }
        int allies = pending.Setup.TeamA.Count;
        // Enemy indices follow the allies. With 3 allies and 2 enemies they are [3, 4], and the
        // result has team B winning with all of them standing and no events.
        int[] enemyIndices = Enumerable.Range(allies, pending.Setup.TeamB.Count).ToArray();
        return ResolveBattle(new BattleResult(Team.B, 0, enemyIndices, Array.Empty<BattleEvent>()));
    }

    private static JsonObject WriteMap(RunMap map) => new()
    {
        ["act"] = map.Act,
        ["nodes"] = new JsonArray(map.Nodes.Select(n => (JsonNode)new JsonObject
        {
            // Ids are written so that ReadMap can check they run 0, 1, 2 and so on in order.
            ["id"] = n.Id,
            ["floor"] = n.Floor,
            ["lane"] = n.Lane,
            ["kind"] = n.Kind.ToString(),
            ["next"] = SaveJson.Ints(n.Next),
        }).ToArray()),
    };

    private RunMap? ReadMap(JsonObject? saved)
    {
        // A map saved for another act is not reused.
        if (saved == null || SaveJson.Int(saved, "act", 0) != Act)
            return null;

        var nodes = new List<MapNode>();
        foreach (var node in SaveJson.Arr(saved, "nodes").OfType<JsonObject>())
        {
            // An unknown kind, or an id that is not the next in sequence, rejects the whole map.
            if (SaveJson.Enum<NodeKind>(SaveJson.Str(node, "kind")) is not NodeKind kind || SaveJson.Int(node, "id", -1) != nodes.Count)
                return null;
            nodes.Add(new MapNode(nodes.Count, SaveJson.Int(node, "floor", 0), SaveJson.Int(node, "lane", 0), kind,
                SaveJson.Ints(SaveJson.Arr(node, "next")).ToArray()));
        }

        // Links only lead forward, and the last node is the boss.
        bool linked = nodes.All(n => n.Next.All(next => next > n.Id && next < nodes.Count));
        // Returns null for an empty map, any backward or out-of-range link, or a last node that is
        // not the boss.
        return nodes.Count > 0 && linked && nodes[^1].Kind == NodeKind.Boss ? new RunMap(Act, nodes) : null;
    }

    private static JsonObject WriteEncounter(Encounter encounter, int node)
    {
        var saved = WriteBoard(encounter, node);
        // The herd, strong and squad flags are written only when set, so readers must treat a
        // missing key as unset.
        if (encounter.Herd)
            saved["herd"] = true;
        if (encounter.Strong)
            saved["strong"] = true;
        if (encounter.SquadName is string squad)
            saved["squad"] = squad;
        return saved;
    }

    private static JsonObject WriteBoard(Encounter encounter, int node) => new()
    {
        ["node"] = node,
        ["kind"] = encounter.Kind.ToString(),
        ["depth"] = encounter.Depth,
        ["level"] = encounter.Level,
        ["themes"] = new JsonArray(encounter.Themes.Select(t => (JsonNode)t.ToString()).ToArray()),
        ["hunted"] = encounter.Hunted,
        ["units"] = new JsonArray(encounter.Units.Select(WriteUnit).ToArray()),
    };

    // A unit keeps only as many fields as its last set one needs.
    private static JsonNode WriteUnit(EncounterUnit u)
    {
        // The order is fixed: species, column, row, giant, moves, hunts, lured, shiny.
        JsonNode?[] fields =
        {
            u.SpeciesId,
            u.Column,
            u.Row,
            u.Giant.ToString(),
            u.Moves is MoveSet moves ? OfferJson.Moves(moves) : null,
            u.Hunts,
            u.Lured,
            u.Shiny,
        };
        // For example, a unit that hunts but is neither lured nor shiny keeps six fields, with
        // moves as null if it has none. A shiny unit always keeps all eight.
        int kept = u.Shiny ? 8
            : u.Lured ? 7
            : u.Hunts ? 6
            : u.Moves != null ? 5
            : u.Giant != GiantSize.None ? 4
            : 3;
        return new JsonArray(fields.Take(kept).ToArray());
    }
}
