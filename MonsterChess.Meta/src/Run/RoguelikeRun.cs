/*
 * Runs one roguelike run from starter choice onward and, in this part, handles its travelling
 * visitors: the bench seller, the coach, the collector and the crafter. The constructor checks its
 * pools, seeds every random stream from one seed, builds the offer builder, encounter generator,
 * party and first map, and leaves the run waiting for a starter. ChooseStarter recruits and places
 * the starter, then Begin grants gold, opens the shop and moves the run onto the map. Each player
 * action pairs a Can* check with a journaled action that runs the same check again before changing
 * state. A collector deal moves from a drawn offer, to an open deal once accepted, to a trade on
 * the next act.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Saves;
using MonsterChess.Meta.Upgrades;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Run;

/// <summary>One run: pick a starter, then cross the maps act by act with a growing party.</summary>
public sealed partial class RoguelikeRun : IRunMode
{
    public const string NoBenchSellerReason = "The bench seller isn't here.";

    /// <summary>
    /// Set only by DevForceCoach during placement; RollCoach clears it the first time it runs with
    /// the coach present, so it covers one roll.
    /// </summary>
    private bool coachForced;

    public const string NoCollectorReason = "The collector isn't here.";

    /// <summary>The monster is no stage of what they want.</summary>
    public const string NotWantedReason = "That's not what they want.";

    public const string CollectorAccepted = "See you next act!";

    /// <summary>
    /// The wanted species of the last offer the player let pass; DrawCollectorDeal flags it so the
    /// next draw won't ask for it again. Only the latest ignored ask is kept.
    /// </summary>
    private int? lastCollectorAsk;

    public const string WrongPhaseReason = "You can't do that right now.";

    public const string NotAStarterReason = "That is not one of the starters.";

    public const string UnreachableReason = "You can't reach that from here.";

    public const string NoSuchOfferReason = "There is no such offer.";
    private readonly SpeciesCatalog catalog;
    private readonly IReadOnlyList<AmuletSpec> amuletPool;
    private IReadOnlyList<EventSpec> events;
    private readonly Dictionary<string, TmSpec> modeTms;
    private readonly RunRandom random;
    private readonly OfferBuilder offers;
    private readonly EncounterGenerator generator;

    private bool pickEndsAct;
    private bool restockAfterPicks;
    private PreparedBattle? pending;
    private int? damageMonsterId;
    private string? damageSimSpecies;

    public const string NoDayCareReason = "The Day Care isn't here.";

    public const string NoTypeMateReason = "Nobody here shares its type.";

    public const string DayCareLastMonsterReason = "You can't leave your last monster.";

    /// <summary>
    /// Owned amulets in gain order, with their stack sizes in amuletCounts; Amulets reads both, so
    /// every id listed here needs a count entry and exactly one matching spec in the pool.
    /// </summary>
    private readonly List<string> amuletOrder = [];
    private readonly Dictionary<string, int> amuletCounts = new(StringComparer.Ordinal);
    private readonly Dictionary<int, Encounter> nodeEncounters = [];
    private readonly List<int> visited = [];

    internal MythicalGate Mythicals { get; } = new();

    private readonly List<BoardItem> boardItems = [];
    private Hex[] savingPotions = [];

    public const string NothingHereReason = "There is nothing to pick up there.";

    public const string FullHpReason = "HP is already full.";

    public const string HexTakenReason = "Another item is already there.";

    public const string OffBoardReason = "Items stay on the board.";

    public const string PotionSavesThisFightReason = "This Potion saves a monster in this fight.";

    /// <summary>The items the board rolled for the node you're at.</summary>
    private IReadOnlyList<BoardItem> rolled;

    private bool stoneRolledAtNode;
    /// <summary>
    /// Fixed at StoneSlotCount entries; each entry is nullable, so a slot can hold no stones at
    /// all.
    /// </summary>
    private readonly (ElementType Type, int Count)?[] stoneSlots = new (ElementType, int)?[StoneSlotCount];
    private readonly List<Dictionary<ElementType, int>> recentDamage = [];

    private bool growthForced;

    private bool herdForced;

    public const string NoNaturalistReason = "The Naturalist isn't here.";

    public const string NothingNewReason = "Nothing new since last time.";

    public const string NoRancherReason = "The Rancher isn't here.";

    public const string NoHerdReason = "You need at least three of that species.";

    public const string NothingLeftReason = "This run can't continue on this version.";

    public const string NoSellerReason = "There is no one selling stones.";

    public const string NoStonesOnSaleReason = "No stones are on sale.";

    public const string NoSellerGoodsReason = "No seller's goods are out.";

    public const int StoneSlotCount = 8;

    public const string NotStonesReason = "They don't take stones.";

    public const string SlotTakenTypeReason = "Those stones are already in another slot.";

    public const string NoSuchSlotReason = "There is no such slot.";

    public const string NotEnoughHeldReason = "You don't hold that many.";

    public const string LurePendingReason = "A Mythical is already on its way.";

    public const int StreakDamageBattles = 3;

    public const int LateStreakAct = 30;

    private int? tankMonsterId;
    private string? tankSimSpecies;

    public const string NoTmSellerReason = "There is no one selling TMs.";

    public const string NoTmsOnSaleReason = "No TMs are on sale.";

    public const string NoTraderReason = "There is no one to trade with.";

    public const string NoTutorReason = "There is no move tutor here.";

    public const string NotOfferedReason = "The tutor isn't offering that move.";

    public const string NothingToTeachReason = "There's nothing I can teach it.";

    private readonly Dictionary<int, TutorDraw> tutorOffers = [];

    private readonly HashSet<string> seenEvents = new(StringComparer.Ordinal);

    public const int TutorOfferCount = 4;

    public const string TooHurtReason = "You're too hurt to pay that.";

    public const string NoVisitorReason = "There is no one here.";

    public const string NotAcceptedReason = "That's not what they want.";

    public const string HugeAlreadyReason = "It can't grow any bigger.";

    public const string DittoGrowReason = "Ditto takes its foe's size.";
    public bool BenchSellerHere { get; private set; }

    /// <summary>
    /// The seller offers at most 4 slots and never more than the bench has room for: with 2 slots
    /// of room left it sells 2, with 7 left it still sells 4.
    /// </summary>
    public int BenchSlotsForSale =>
        Math.Min(4, PartyLimits.MaxBenchSlots - Party.Limits.BenchSlots);

    /// <summary>
    /// The seller can only show up when the mode has one, from act 20 on, and while the bench is
    /// below its maximum.
    /// </summary>
    private bool BenchSellerBelongsHere =>
        Mode.HasBenchSeller && Act >= 20 && Party.Limits.BenchSlots < PartyLimits.MaxBenchSlots;

    /// <summary>
    /// Checks run in order: phase, seller present, count between 1 and what is for sale, then gold;
    /// buying 2 slots at a price of 5 needs 10 gold.
    /// </summary>
    public IntentResult CanBuyBenchSlots(int count) =>
        Phase != RunPhase.Placement
            ? Wrong()
            : !BenchSellerHere
                ? IntentResult.Refused(NoBenchSellerReason)
                : count < 1 || count > BenchSlotsForSale
                    ? IntentResult.Refused("The bench can't grow any further.")
                    : Party.Gold < count * Party.Progression.BenchSlotPrice
                        ? IntentResult.Refused("Not enough gold.")
                        : IntentResult.Done;

    /// <summary>
    /// The public entry hands the core call to the journal with its name and count; the core
    /// repeats the check, so a stale check can't slip through.
    /// </summary>
    public IntentResult BuyBenchSlots(int count) =>
        Journal.Intent(nameof(BuyBenchSlots), () => BuyBenchSlotsCore(count), count);

    private IntentResult BuyBenchSlotsCore(int count)
    {
        var check = CanBuyBenchSlots(count);
        if (!check.Ok) return check;
        var bought = Party.BuyBenchSlots(count);
        // The seller leaves only after a purchase the party accepted; a refusal from the party
        // keeps the seller here.
        if (bought.Ok) BenchSellerHere = false;
        return bought;
    }

    /// <summary>
    /// The flag takes the placement test's result, so calling this outside placement sends any
    /// present seller away instead of summoning one.
    /// </summary>
    public void DevSummonBenchSeller() =>
        Journal.Call(nameof(DevSummonBenchSeller), () => BenchSellerHere = Phase == RunPhase.Placement);

    /// <summary>
    /// The &amp;&amp; short-circuits, so the bench-seller stream is only drawn from when the seller
    /// belongs here; the odds are 15 plus the start's visitor bonus.
    /// </summary>
    private void RollBenchSeller() => BenchSellerHere = BenchSellerBelongsHere
        && random.BenchSeller.Chance(15 + Start.VisitorChancePercent);

    /// <summary>Help can arrive at an elite node, or anywhere while it is forced.</summary>
    public bool CoachHere =>
        Phase is RunPhase.Placement or RunPhase.Picking
        && (coachForced || CurrentNode?.Kind == NodeKind.Elite);

    /// <summary>Test-only: the next elite lets help in whatever the odds say.</summary>
    public void DevForceCoach() => Journal.Call(nameof(DevForceCoach), () => coachForced = Phase == RunPhase.Placement);

    /// <summary>
    /// Help counts as sent only when some unit spawned after tick 0; spawns at tick 0 don't count.
    /// </summary>
    private static bool CoachSentHelp(BattleResult result) =>
        result.Events.OfType<UnitSpawned>().Any(e => e.Tick > 0);

    /// <summary>
    /// Returns null when no coach can be here. Otherwise the forced flag is read and cleared before
    /// any roll, and a forced coach skips the 33 odds entirely, so the coach stream isn't drawn
    /// from. Encounter must already be set, since it is passed on without a null check.
    /// </summary>
    private UnitSpec? RollCoach()
    {
        if (!CoachHere)
        {
            return null;
        }

        var forced = coachForced;
        coachForced = false;
        return forced || random.Coach.Chance(33)
            ? generator.Reinforcement(Encounter!, Act, random.Coach, MapAct, EnemyMatch)
            : null;
    }

    /// <summary>
    /// The offer waiting for the player to accept; it is cleared on acceptance and whenever the
    /// collector is rolled again.
    /// </summary>
    public CollectorDeal? CollectorOffer { get; private set; }

    /// <summary>The deal the player accepted, due on its trade act.</summary>
    public CollectorDeal? CollectorDealOpen { get; private set; }

    public bool CollectorHere { get; private set; }

    /// <summary>
    /// True only on the deal's trade act while the collector is present; with a deal drawn in act 4
    /// this holds only in act 5.
    /// </summary>
    public bool CollectorTrading => CollectorHere && CollectorDealOpen is { } open && Act == open.TradeAct;

    /// <summary>What the collector has to say this act.</summary>
    public string CollectorLine =>
        (CollectorOffer, CollectorDealOpen) switch
        {
            ({ } offer, _) => $"Bring me a {Name(offer.WantedSpecies)} next act and my {Name(offer.RewardSpecies)} is yours.",
            (_, { } open) when CollectorTrading => $"Got a {Name(open.WantedSpecies)} for me?",
            _ => CollectorAccepted,
        };

    /// <summary>
    /// Resolves a species id to its catalog name for the collector's lines.
    /// </summary>
    private string Name(int speciesId) => catalog.ById(speciesId).Name;

    /// <summary>A line includes everything the base species evolves into, along every branch.</summary>
    public bool InLine(int baseId, int speciesId) =>
        baseId == speciesId
        || catalog.ById(baseId).Evolutions.Any(step => InLine(step.TargetId, speciesId));

    /// <summary>
    /// False when no deal is open or the monster isn't in the party. Otherwise InLine walks every
    /// evolution branch from the wanted base, so an evolved form counts: if A evolves to B and B to
    /// C, a C in the party fits a deal that wants A.
    /// </summary>
    public bool InCollectorLine(int monsterId)
    {
        if (CollectorDealOpen is not { } deal || Party.Find(monsterId) is not { } monster)
        {
            return false;
        }

        return InLine(deal.WantedSpecies, monster.SpeciesId);
    }

    /// <summary>
    /// Needs the placement phase, the collector present and an offer still pending; a deal already
    /// accepted can't be accepted twice.
    /// </summary>
    public IntentResult CanAcceptCollector() =>
        Phase != RunPhase.Placement
            ? Wrong()
            : CollectorHere && CollectorOffer is not null ? IntentResult.Done : IntentResult.Refused(NoCollectorReason);

    /// <summary>
    /// Moving the offer into the open deal clears the offer, which switches CollectorLine and keeps
    /// the trade act fixed when the deal was drawn.
    /// </summary>
    public IntentResult AcceptCollector() => Journal.Intent(nameof(AcceptCollector), () =>
    {
        var check = CanAcceptCollector();
        if (check.Ok)
        {
            CollectorDealOpen = CollectorOffer;
            CollectorOffer = null;
        }

        return check;
    });

    /// <summary>
    /// Checks run in order: phase, trading act, party membership, then whether the monster is in
    /// the wanted line.
    /// </summary>
    public IntentResult CanTradeWithCollector(int monsterId)
    {
        if (Phase != RunPhase.Placement)
        {
            return Wrong();
        }

        if (!CollectorTrading)
        {
            return IntentResult.Refused(NoCollectorReason);
        }

        return Party.Find(monsterId) is null
            ? IntentResult.Refused("That monster is not in your party.")
            : InCollectorLine(monsterId) ? IntentResult.Done : IntentResult.Refused(NotWantedReason);
    }

    /// <summary>
    /// The journaled lambda can't assign the out parameter, so it writes the captured local; when
    /// the check refuses, rewardId stays -1.
    /// </summary>
    public IntentResult TradeWithCollector(int monsterId, out int rewardId)
    {
        var got = -1;
        var result = Journal.Intent(nameof(TradeWithCollector), () =>
        {
            var check = CanTradeWithCollector(monsterId);
            if (!check.Ok)
            {
                return check;
            }

            var deal = CollectorDealOpen!;
            // A Mythical reward arrives at level 1; any other reward takes the traded monster's
            // level.
            var rewardLevel = deal.RewardMythical ? 1 : Party.Find(monsterId)!.Level;
            var traded = Party.TradeAway(monsterId, deal.RewardSpecies, rewardLevel, out got);
            // The deal closes and the collector leaves only after a successful trade; a refused
            // trade keeps both.
            if (traded.Ok)
            {
                CollectorDealOpen = null;
                CollectorHere = false;
            }

            return traded;
        }, monsterId);
        rewardId = got;
        return result;
    }

    /// <summary>
    /// Does nothing outside placement. An open deal due this act only brings the collector to
    /// trade; otherwise any open deal is dropped and a fresh offer is drawn.
    /// </summary>
    public void DevSummonCollector() => Journal.Call(nameof(DevSummonCollector), () =>
    {
        if (Phase != RunPhase.Placement)
        {
            return;
        }

        if (CollectorDealOpen is { } leftover && leftover.TradeAct == Act)
        {
            CollectorHere = true;
            return;
        }

        CollectorDealOpen = null;
        CollectorOffer = DrawCollectorDeal();
        CollectorHere = true;
    });

    /// <summary>
    /// Runs per node and first resets presence and any pending offer. An open deal past its trade
    /// act is dropped; one not yet past it keeps new offers away, and the collector shows only on
    /// the trade act. With a deal due in act 5, nodes in act 4 see no collector, act 5 brings them
    /// to trade, and act 6 drops the deal.
    /// </summary>
    internal void RollCollector()
    {
        CollectorHere = false;
        CollectorOffer = null;
        if (CollectorDealOpen is { } deal)
        {
            if (Act > deal.TradeAct)
            {
                CollectorDealOpen = null;
            }
            else
            {
                CollectorHere = Act == deal.TradeAct;
                return;
            }
        }

        // The node-kind test is applied first, so the collector stream is only drawn from at wild,
        // elite and mimic nodes; the odds are 15 plus the start's visitor bonus.
        if (CurrentNode!.Kind is NodeKind.Wild or NodeKind.Elite or NodeKind.Mimic && random.Collector.Chance(15 + Start.VisitorChancePercent))
        {
            CollectorOffer = DrawCollectorDeal();
            CollectorHere = true;
        }
    }

    /// <summary>
    /// The wanted species is drawn against the wild enemy level at this depth, with a predicate
    /// that flags the last ignored ask and any species sharing a line with a party monster in
    /// either direction. A Mythical reward is only possible when the gate allows this act, and the
    /// gate is told when one is drawn. The trade falls due next act.
    /// </summary>
    private CollectorDeal DrawCollectorDeal()
    {
        var wanted = offers.CollectorWanted(
            Act,
            RunRules.EnemyLevel(NodeKind.Wild, Mode.EnemyDepth(Depth), Party.Progression),
            random.Collector,
            id => id == lastCollectorAsk || Party.Monsters.Any(m => InLine(id, m.SpeciesId) || InLine(m.SpeciesId, id)));
        var reward = offers.CollectorReward(wanted, Act, random.Collector, out var rewardMythical, Mythicals.Allows(Act));
        if (rewardMythical)
        {
            Mythicals.Saw(Act);
        }

        return new CollectorDeal(wanted, reward, rewardMythical, Act + 1);
    }

    /// <summary>Ignoring them keeps the same ask from coming back.</summary>
    private void CollectorLeaves()
    {
        // Only a pending offer is remembered as ignored; an accepted open deal is left as it is.
        if (CollectorOffer is { } offer)
        {
            lastCollectorAsk = offer.WantedSpecies;
        }

        CollectorOffer = null;
        CollectorHere = false;
    }

    /// <summary>
    /// Refusal text naming the crafter's full price for the current act.
    /// </summary>
    public static string CrafterShortReason(int stones, int tms) =>
        $"Needs {stones} stones and {tms} TMs.";

    /// <summary>
    /// Combines the crafter-specific acceptance check with whether the party can pay this act's
    /// price.
    /// </summary>
    public IntentResult CanTakeDeal() => Check(
        EventAccepts.Crafter,
        CrafterAffordable());

    /// <summary>
    /// Same out-capture pattern as TradeWithCollector: the report produced inside the journaled
    /// lambda is copied out afterwards.
    /// </summary>
    public IntentResult TakeDeal(out EventReport? report)
    {
        EventReport? got = null;
        var result = Journal.Intent(nameof(TakeDeal), () =>
        {
            var check = CanTakeDeal();
            return Use(check, () => { }, out got);
        });
        report = got;
        return result;
    }

    /// <summary>
    /// Stones count across all types together: a price of 5 stones is met by 2 of one type and 3 of
    /// another.
    /// </summary>
    private IntentResult CrafterAffordable()
    {
        var stones = RunRules.CrafterStones(Act);
        var tms = RunRules.CrafterTms(Act);
        var total = Enum.GetValues<ElementType>().Sum(Party.StonesOf);
        return total >= stones && Party.InventoryTms.Count >= tms
            ? IntentResult.Done
            : IntentResult.Refused(CrafterShortReason(stones, tms));
    }

    /// <summary>
    /// Takes the price one stone at a time with a weighted draw, so types held in larger numbers
    /// are likelier to go. It relies on the party holding enough stones and TMs, since an empty
    /// holding leaves no type to draw from.
    /// </summary>
    private void TakeCrafterPrice(List<EventEffect> effects)
    {
        var streams = random.Events;
        var stones = new Dictionary<ElementType, int>();
        for (var stone = 0; stone < RunRules.CrafterStones(Act); stone++)
        {
            // Re-read per stone so a type the player ran out of mid-price can't be rolled again.
            var held = Enum.GetValues<ElementType>().Where(t => Party.StonesOf(t) > 0).ToArray();
            var total = held.Sum(Party.StonesOf);
            var pick = streams.NextInt(total);
            // Walks held types in order, subtracting each count from the pick until it drops below
            // zero: holding 2 of the first type and 3 of the second, a pick of 3 passes the first
            // type (3 - 2 = 1) and lands on the second (1 - 3 = -2).
            var taken = held.First(t => (pick -= Party.StonesOf(t)) < 0);
            Party.SpendStones(taken, 1);
            stones[taken] = stones.GetValueOrDefault(taken) + 1;
        }

        // Sorted rather than left in roll order, so the report reads the same no matter what was rolled first.
        foreach (var (type, count) in stones.OrderBy(t => t.Key))
        {
            effects.Add(new StonesSpent(type, count));
        }

        // Each TM is drawn from the inventory as it stands after the previous take, so the same id
        // is drawn again only if more copies remain.
        for (var tm = 0; tm < RunRules.CrafterTms(Act); tm++)
        {
            var tms = Party.InventoryTms;
            var moveId = tms[streams.NextInt(tms.Count)];
            RequireGrantAccepted(Party.TakeTm(moveId));
            effects.Add(new TmTaken(moveId));
        }
    }

    /// <summary>
    /// The roll is compared with cumulative odds: with odds of 20 and 30, a roll of 15 gives Ultra
    /// Balls, 40 gives Premier Balls and 70 gives Vitamins. Balls come from the mode extension;
    /// each vitamin's kind is rolled separately.
    /// </summary>
    private void Craft(List<EventEffect> effects)
    {
        var streams = random.Events;
        var odds = RunRules.CrafterOdds(Act);
        var roll = streams.NextInt(100);
        var prize = roll < odds[0] ? CraftPrize.UltraBalls : roll < odds[0] + odds[1] ? CraftPrize.PremierBalls : CraftPrize.Vitamins;
        var count = prize switch
        {
            CraftPrize.UltraBalls => RunRules.CrafterUltraBalls(Act),
            CraftPrize.PremierBalls => RunRules.CrafterPremierBalls(Act),
            _ => RunRules.CrafterVitamins(Act),
        };
        var vitamins = Enum.GetValues<Vitamin>();
        for (var i = 0; i < count; i++)
        {
            var item = prize switch
            {
                CraftPrize.UltraBalls => Extension.CraftBall(BallKind.Ultra),
                CraftPrize.PremierBalls => Extension.CraftBall(BallKind.Premier),
                _ => new VitaminItem(default, 0, vitamins[streams.NextInt(vitamins.Length)]),
            };
            Give(item, effects);
        }

        // The summary effect is added after every item has been given, so it follows the
        // individual item effects.
        effects.Add(new Crafted(prize, count));
    }

    /// <summary>
    /// Validates inputs in order (at least one event, at least 3 amulets, at least one tier 1 TM)
    /// and throws ArgumentException on the first that fails. Events, amulets and TMs are copied, so
    /// later changes to the caller's collections don't reach the run.
    /// </summary>
    public RoguelikeRun(
        ulong seed,
        SpeciesCatalog catalog,
        IReadOnlyDictionary<string, TmSpec> tms,
        RunCatalog run,
        IReadOnlyList<AmuletSpec> amulets,
        IReadOnlyList<EventSpec> events,
        GameMode? mode = null,
        RunStart? start = null,
        IReadOnlyList<EliteSquad>? squads = null)
    {
        // Mode is set first because the offer builder, encounter generator and party below all
        // read its progression.
        Mode = mode ?? GameMode.Capture;
        this.events = events.ToArray();
        if (this.events.Count == 0)
        {
            throw new ArgumentException("There are no events.", nameof(events));
        }

        amuletPool = amulets.ToArray();
        if (amuletPool.Count < 3)
        {
            throw new ArgumentException("A run needs at least 3 amulets.", nameof(amulets));
        }

        modeTms = tms.ToDictionary(p => p.Key, p => p.Value, StringComparer.Ordinal);
        if (!modeTms.Values.Any(t => t.Tier == 1))
        {
            throw new ArgumentException("There is no tier 1 TM, which every act can draw.", nameof(tms));
        }

        this.catalog = catalog;
        // Every random stream the run uses comes from this one seed, so two runs with the same
        // seed and the same choices roll alike.
        random = new RunRandom(seed);
        offers = new OfferBuilder(catalog, modeTms, run, Mode.Progression);
        generator = new EncounterGenerator(catalog, run, Mode.Progression, squads);
        Starters = run.Starters;
        Journal = new RunJournal();
        Party = new Party(catalog, tms, random.Learn, Mode.Progression, Mode.PartyLimits, Journal) { Tiers = run.Tiers };
        Start = start ?? RunStart.None;
        Party.VigorPermille = Start.VigorPermille;
        // A run starts with 20 HP in act 1, on a map built from act 1's shape and map stream.
        Hp = 20;
        Act = 1;
        Map = MapGenerator.Generate(Act, Mode.MapShapeFor(Act), random.Map(Act));
        Phase = RunPhase.ChoosingStarter;
        // The extension is created last, once the party, journal and map it may read are in place.
        Extension = Mode.Extend(this);
    }

    public RunPhase Phase { get; private set; }

    public RunStart Start { get; private set; }

    public int BpEarned { get; private set; }

    /// <summary>
    /// Interest cap bonus from owned amulets plus the start's own bonus.
    /// </summary>
    public int InterestCapBonus => AmuletEffects.InterestCap(Amulets) + Start.InterestCap;

    public RunJournal Journal { get; }

    public GameMode Mode { get; }

    public ModeExtension Extension { get; }

    public IReadOnlyList<FighterStats> LastBattleStats { get; private set; }

    internal PreparedBattle? Pending => pending;

    internal RunRandom Streams => random;

    internal SpeciesCatalog Catalog => catalog;

    internal IReadOnlyList<EventSpec> EventPool => events;

    internal IReadOnlyList<AmuletSpec> AmuletPool => amuletPool;

    internal IReadOnlyCollection<string> TmPool => modeTms.Keys;

    public int Hp { get; private set; }

    public int Act { get; private set; }

    public int Depth { get; private set; }

    public RunMap Map { get; private set; }

    public MapNode? CurrentNode { get; private set; }

    /// <summary>
    /// Day when no node is current; otherwise light is rolled from act and node id, so the same
    /// node always gets the same light.
    /// </summary>
    public TimeOfDay Light => CurrentNode is null ? TimeOfDay.Day : random.Light(Act, CurrentNode.Id);

    /// <summary>
    /// Before any node is entered the act's default map is used; after that each node's arena map
    /// is rolled from act and node id.
    /// </summary>
    public int MapAct => CurrentNode is null ? RunRules.MapAct(Act) : MapAt(CurrentNode);

    public int MapAt(MapNode node) => random.ArenaMap(Act, node.Id);

    /// <summary>
    /// Themes only exist with both an encounter and a current node; the picker is given the depth
    /// minus one.
    /// </summary>
    public ElementType? ArenaTheme =>
        Encounter is not null && CurrentNode is not null
            ? ArenaThemes.Pick(Encounter, catalog, Act, Depth - 1)
            : null;

    public Weather? ForcedWeather { get; set; }

    /// <summary>
    /// Default weather when no node is current; otherwise the node's weather.
    /// </summary>
    public Weather Weather => CurrentNode is null ? default : WeatherAt(CurrentNode);

    /// <summary>
    /// A forced weather overrides the seeded roll for every node.
    /// </summary>
    public Weather WeatherAt(MapNode node) =>
        ForcedWeather ?? random.Weather(Act, node.Id, node.Kind);

    public IReadOnlyList<int> Visited => visited;

    public Party Party { get; }

    public IReadOnlyList<int> Starters { get; }

    public int? StarterId { get; internal set; }

    public Shop Shop { get; private set; }

    public IReadOnlyList<Offer> Offers { get; private set; }

    /// <summary>
    /// Builds a new list on each read, pairing every owned id with its single spec and stack count.
    /// </summary>
    public IReadOnlyList<OwnedAmulet> Amulets =>
        amuletOrder.Select(id => new OwnedAmulet(amuletPool.Single(a => a.Id == id), amuletCounts[id])).ToArray();

    public Encounter? Encounter { get; internal set; }

    public IReadOnlyList<UnitPlacement> Enemy { get; private set; }

    public MatchFactors EnemyMatch { get; private set; }

    public IReadOnlyList<MimicUnit> LastBattleFormation { get; private set; }

    /// <summary>
    /// Public entry goes through the journal with the chosen species; the core does the checking.
    /// </summary>
    public IntentResult ChooseStarter(int speciesId) =>
        Journal.Intent(nameof(ChooseStarter), () => ChooseStarterCore(speciesId), speciesId);

    /// <summary>
    /// Refuses outside the starter phase or for a species not among the starters. A start with a
    /// lead level above 1 recruits at that level; otherwise the starter is recruited normally and
    /// its move set is replaced by its single starter move.
    /// </summary>
    private IntentResult ChooseStarterCore(int speciesId)
    {
        if (Phase != RunPhase.ChoosingStarter)
        {
            return Wrong();
        }

        if (!Starters.Contains(speciesId))
        {
            return IntentResult.Refused(NotAStarterReason);
        }

        int monsterId;
        if (Start.LeadLevel > 1)
        {
            Party.Recruit(speciesId, Start.LeadLevel, out monsterId);
        }
        else
        {
            Party.Recruit(speciesId, out monsterId);
            Party.Find(monsterId)!.Moves = new MoveSet(new[] { catalog.StarterMove(catalog.ById(speciesId)).Id });
        }

        // The starter always begins on cell (3, 3) before the run begins.
        Party.MoveToCell(monsterId, StarterCell);
        StarterId = speciesId;
        Begin();
        return IntentResult.Done;
    }

    internal static Cell StarterCell => new(3, 3);

    /// <summary>
    /// Grants 6 gold plus the start's bonus, builds the shop for the current act, tells the
    /// extension a starter was chosen, applies the start, and only then moves to the map phase.
    /// </summary>
    internal void Begin()
    {
        Party.GrantGold(6 + Start.Gold);
        Shop = new Shop(offers, Party, Act, random.Shop, Mode, Journal);
        Extension.StarterChosen();
        ApplyStart();
        Phase = RunPhase.OnMap;
    }
}
