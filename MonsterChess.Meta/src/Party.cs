using System.Collections.ObjectModel;
using System.Text.Json.Nodes;
using MonsterChess.Content;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta;

/// <summary>The run's ledger: every monster, their costs, the board, and the bench.</summary>
/// <remarks>
/// It owns the run's state. It knows what is legal — affordability, what an
/// evolution costs, where a monster may stand — and so it is where the legality
/// checks live. A screen asks a <c>Can…</c> method to dim a button and the
/// action itself to act; both answer from one place, and a save load trusts
/// neither, because a save is a file outside the binary and free to be edited.
/// The UI draws; it never decides.
/// </remarks>
public sealed class Party
{
    public const string DittoVitaminReason = "Ditto copies its foe's stats.";
    public const string DittoEtherReason = "Ditto only knows Transform.";
    public const string EmptyMoveSlotReason = "There is no move in that slot.";
    int rareCandies;

    // Why things refuse, once, where a sentence is forever.
    public const string NotInPartyReason = "That monster is not in your party.";
    public const string OffHalfReason = "Monsters can only stand on your half of the board.";
    public const string NoSuchSlotReason = "There is no such bench slot.";
    public const string BenchFullReason = "The bench is full.";
    public const string PlaceTakenReason = "A monster already stands there.";
    public const string NoSuchSpeciesReason = "No such species.";
    public const string NoSuchTmReason = "No such TM.";
    public const string TmNotOwnedReason = "That TM is not in your inventory.";
    public const string StoneNotOwnedReason = "You have no stone of that type.";
    public const string PotionNotOwnedReason = "You have no Potion.";
    public const string EmptyBoardReason = "Place at least one monster on the board.";
    public const string NotEnoughGoldReason = "Not enough gold.";
    public const string LastMonsterReason = "You can't sell your last monster.";
    public const string NotAvailableReason = "That move is not waiting to be learned.";
    public const string AlreadyKnownReason = "It already knows that move.";
    public const string NoSuchMoveSlotReason = "There is no such move slot.";
    public const string BenchAtMaxReason = "The bench can't grow any further.";

    // Lazy slots: a null entry is an empty bench spot.  The array starts sized
    // to Limits.BenchSlots and GrowBench widens it while keeping every occupant
    // where it stands.
    int?[] bench;
    readonly Dictionary<Vitamin, int> vitamins = new();
    readonly Dictionary<EtherKind, int> ethers = new();
    readonly List<OwnedMonster> monsters = new();
    readonly Dictionary<int, Location> locations = new();
    readonly Dictionary<Cell, int> board = new();
    readonly Dictionary<ElementType, int> stones = new();
    readonly List<string> tms = new();
    readonly List<DraftNews> news = new();
    readonly ReadOnlyDictionary<Cell, int> boardView;
    readonly ReadOnlyCollection<OwnedMonster> monstersView;
    readonly ReadOnlyCollection<string> tmsView;
    readonly DeterministicRandom learnRandom;
    readonly RunJournal journal;
    int nextMonsterId;

    public const string TyrogueBenchReason =
        "Place Tyrogue on the board to evolve: back row Hitmonlee, middle Hitmontop, front Hitmonchan.";

    public const string NothingThereReason = "Nothing there.";

    public int VitaminsOf(Vitamin kind) => vitamins.GetValueOrDefault(kind);
    public int EthersOf(EtherKind kind) => ethers.GetValueOrDefault(kind);

    public static string AlreadyCutReason(string moveName) => moveName + " already casts at half the bar.";

    public static string NoneOwnedReason(string itemName) => "You have no " + itemName + ".";

    /// <summary>A win's parcel, paid to whoever will use it.</summary>
    public void GrantVitamin(Vitamin kind) => journal.Call(nameof(GrantVitamin), () => { vitamins[kind] = VitaminsOf(kind) + 1; }, kind);

    public void GrantEther(EtherKind kind) => journal.Call(nameof(GrantEther), () => { ethers[kind] = EthersOf(kind) + 1; }, kind);

    /// <summary>Whether a monster would take this vitamin: not in the party, Ditto, or none owned.</summary>
    public IntentResult CanUseVitamin(int monsterId, Vitamin kind) => CheckUseVitamin(monsterId, kind, out _);

    public IntentResult UseVitamin(int monsterId, Vitamin kind) => journal.Intent(nameof(UseVitamin), () => UseVitaminCore(monsterId, kind), monsterId, kind);

    IntentResult UseVitaminCore(int monsterId, Vitamin kind)
    {
        var result = CheckUseVitamin(monsterId, kind, out var monster);
        if (result.Ok) { monster!.AddVitamin(kind); vitamins[kind] = VitaminsOf(kind) - 1; }
        return result;
    }

    IntentResult CheckUseVitamin(int monsterId, Vitamin kind, out OwnedMonster? monster)
    {
        monster = Find(monsterId);
        if (monster is null) return IntentResult.Refused(NotInPartyReason);
        // Ditto copies its foe's stats, so a vitamin would do nothing.
        if (monster.SpeciesId == EncounterGenerator.Ditto) return IntentResult.Refused(DittoVitaminReason);
        if (VitaminsOf(kind) == 0) return IntentResult.Refused(NoneOwnedReason(BoostRules.Name(kind)));
        return IntentResult.Done;
    }

    /// <summary>
    /// Whether a monster would take it: not in the party, no such slot, Ditto,
    /// none of that brand, an empty move, or a move already fully cut.
    /// </summary>
    public IntentResult CanUseEther(int monsterId, EtherKind kind, int slot) => CheckUseEther(monsterId, kind, slot, out _);

    public IntentResult UseEther(int monsterId, EtherKind kind, int slot) => journal.Intent(nameof(UseEther), () => UseEtherCore(monsterId, kind, slot), monsterId, kind, slot);

    IntentResult UseEtherCore(int monsterId, EtherKind kind, int slot)
    {
        var result = CheckUseEther(monsterId, kind, slot, out var monster);
        if (result.Ok)
        {
            // A cut never goes past the full bar.
            monster!.AddCastCut(slot, Math.Min(BoostRules.Cut(kind), BoostRules.MaxCastCut - monster.CastCut(slot)));
            ethers[kind] = EthersOf(kind) - 1;
        }
        return result;
    }

    IntentResult CheckUseEther(int monsterId, EtherKind kind, int slot, out OwnedMonster? monster)
    {
        monster = Find(monsterId);
        if (monster is null) return IntentResult.Refused(NotInPartyReason);
        // Move slots are 0 to 3. The range is checked before the slot is read from Moves.
        if (slot is < 0 or >= 4) return IntentResult.Refused(NoSuchMoveSlotReason);
        if (monster.SpeciesId == EncounterGenerator.Ditto) return IntentResult.Refused(DittoEtherReason);
        if (EthersOf(kind) == 0) return IntentResult.Refused(NoneOwnedReason(BoostRules.Name(kind)));
        var move = monster.Moves[slot];
        if (move is null) return IntentResult.Refused(EmptyMoveSlotReason);
        // A slot cut to 3 or more is refused, so an ether is never used for nothing.
        if (monster.CastCut(slot) >= BoostRules.MaxCastCut) return IntentResult.Refused(AlreadyCutReason(Catalog.Spells[move].Name));
        return IntentResult.Done;
    }

    public IntentResult SellVitamin(Vitamin kind) => journal.Intent(nameof(SellVitamin), () => SellVitaminCore(kind), kind);

    IntentResult SellVitaminCore(Vitamin kind)
    {
        var result = TakeVitaminCore(kind);
        if (result.Ok) Gold += BoostRules.SellPrice(kind);
        return result;
    }

    public IntentResult SellEther(EtherKind kind) => journal.Intent(nameof(SellEther), () => SellEtherCore(kind), kind);

    IntentResult SellEtherCore(EtherKind kind)
    {
        var result = TakeEtherCore(kind);
        if (result.Ok) Gold += BoostRules.SellPrice(kind);
        return result;
    }

    public IntentResult TakeVitamin(Vitamin kind) => journal.Intent(nameof(TakeVitamin), () => TakeVitaminCore(kind), kind);

    IntentResult TakeVitaminCore(Vitamin kind)
    {
        if (VitaminsOf(kind) == 0) return IntentResult.Refused(NoneOwnedReason(BoostRules.Name(kind)));
        vitamins[kind] = VitaminsOf(kind) - 1;
        return IntentResult.Done;
    }

    public IntentResult TakeEther(EtherKind kind) => journal.Intent(nameof(TakeEther), () => TakeEtherCore(kind), kind);

    IntentResult TakeEtherCore(EtherKind kind)
    {
        if (EthersOf(kind) == 0) return IntentResult.Refused(NoneOwnedReason(BoostRules.Name(kind)));
        ethers[kind] = EthersOf(kind) - 1;
        return IntentResult.Done;
    }
    public int RareCandies => rareCandies;

    public void GrantRareCandy() => journal.Call(nameof(GrantRareCandy), () => { rareCandies++; });

    public IntentResult CanUseRareCandy(int monsterId) => CheckUseRareCandy(monsterId, out _);

    public IntentResult UseRareCandy(int monsterId) => journal.Intent(nameof(UseRareCandy), () => UseRareCandyCore(monsterId), monsterId);

    IntentResult UseRareCandyCore(int monsterId)
    {
        var result = CheckUseRareCandy(monsterId, out var monster);
        // The candy gives exactly the XP still needed for the next level, so one candy raises the
        // level by one and may also run a draft.
        if (result.Ok) { AwardXp(monsterId, XpToNextLevel(monster!)); rareCandies--; }
        return result;
    }

    IntentResult CheckUseRareCandy(int monsterId, out OwnedMonster? monster)
    {
        monster = Find(monsterId);
        if (monster is null) return IntentResult.Refused(NotInPartyReason);
        if (rareCandies == 0) return IntentResult.Refused(NoneOwnedReason(BoostRules.RareCandyName));
        return IntentResult.Done;
    }

    public IntentResult SellRareCandy() => journal.Intent(nameof(SellRareCandy), SellRareCandyCore);

    IntentResult SellRareCandyCore()
    {
        if (rareCandies == 0) return IntentResult.Refused(NoneOwnedReason(BoostRules.RareCandyName));
        rareCandies--;
        Gold += BoostRules.RareCandySellPrice;
        return IntentResult.Done;
    }
    public IReadOnlyDictionary<int, int> Tiers { get; init; } = new Dictionary<int, int>();

    List<string?> inventory = new();

    /// <summary>
    /// Without a learnRandom the seed is 0, so draws repeat from run to run. The bench starts at
    /// Limits.BenchSlots spots, all empty.
    /// </summary>
    public Party(SpeciesCatalog catalog, IReadOnlyDictionary<string, TmSpec> tmLibrary, DeterministicRandom? learnRandom = null, Progression? progression = null, PartyLimits? limits = null, RunJournal? journal = null)
    {
        this.journal = journal ?? new RunJournal();
        Catalog = catalog;
        this.learnRandom = learnRandom ?? new DeterministicRandom(0);
        Progression = progression ?? Progression.Standard;
        Limits = limits ?? PartyLimits.Standard;
        TmLibrary = tmLibrary;
        boardView = new ReadOnlyDictionary<Cell, int>(board);
        bench = new int?[Limits.BenchSlots];
        monstersView = monsters.AsReadOnly();
        tmsView = tms.AsReadOnly();
    }

    public SpeciesCatalog Catalog { get; }

    internal RunJournal Journal => journal;
    public Progression Progression { get; }
    public PartyLimits Limits { get; private set; }

    /// <summary>The cap, said once for every place that has to refuse against it.</summary>
    public string BoardFullReason => $"The board holds at most {Limits.BoardCapacity} monsters.";

    public string OverCapacityReason => BoardFullReason + " Sell some or move them to the bench.";

    public int VigorPermille { get; internal set; }

    public IReadOnlyDictionary<string, TmSpec> TmLibrary { get; }
    public IReadOnlyList<OwnedMonster> Monsters => monstersView;
    public IReadOnlyDictionary<Cell, int> Board => boardView;

    /// <summary>Fixed length, null where a spot is empty; it grows through <see cref="BuyBenchSlots"/> and a loaded save.</summary>
    public IReadOnlyList<int?> Bench => Array.AsReadOnly(bench);
    public int Gold { get; private set; }
    public IReadOnlyList<string> InventoryTms => tmsView;
    public int StonesOf(ElementType type) => stones.TryGetValue(type, out var count) ? count : 0;
    public int Potions { get; private set; }

    public OwnedMonster? Find(int monsterId) => monsters.Find(m => m.Id == monsterId);
    public Location? LocationOf(int monsterId) => locations.TryGetValue(monsterId, out var at) ? at : null;

    /// <summary>The monster at a place, or null when it is empty (or the bench index is off).</summary>
    public int? MonsterAt(Location location) => location switch
    {
        BoardLocation { Cell: var cell } => board.TryGetValue(cell, out var id) ? id : null,
        BenchLocation { Slot: var slot } when slot >= 0 && slot < Limits.BenchSlots => bench[slot],
        _ => null,
    };

    /// <summary>
    /// A new level-1 recruit on the first free bench spot. Fails when the
    /// species is unknown or the bench has no free spot.
    /// </summary>
    public IntentResult Recruit(int speciesId, out int monsterId)
    {
        var id = -1;
        // A level-1 recruit goes through the level overload, so it is recorded as a Recruit nested
        // inside a Recruit.
        var result = journal.Intent(nameof(Recruit), () => Recruit(speciesId, 1, out id), speciesId);
        monsterId = id;
        return result;
    }

    /// <summary>A new recruit at a level, on the first free bench spot.</summary>
    public IntentResult Recruit(int speciesId, int level, out int monsterId)
    {
        var id = -1;
        var result = journal.Intent(nameof(Recruit), () => RecruitCore(speciesId, level, out id), speciesId, level);
        monsterId = id;
        return result;
    }

    /// <summary>
    /// Picks the first empty bench slot. When there is none, it still tells an unknown species
    /// apart from a full bench.
    /// </summary>
    IntentResult RecruitCore(int speciesId, int level, out int monsterId)
    {
        var freeSlot = Array.IndexOf(bench, null);
        if (freeSlot < 0)
        {
            monsterId = -1;
            // A full bench and an unknown species refuse with different sentences.
            return Catalog.All.Any(s => s.Id == speciesId) ? IntentResult.Refused(BenchFullReason) : IntentResult.Refused(NoSuchSpeciesReason);
        }
        return Recruit(speciesId, level, new BenchLocation(freeSlot), out monsterId);
    }

    /// <summary>
    /// A new recruit at a given level, placed on the bench or the board, so the
    /// rules stay one.
    /// </summary>
    public IntentResult Recruit(int speciesId, int level, Location at, out int monsterId, MoveSet? moves = null, bool shiny = false)
    {
        var id = -1;
        var result = journal.Intent(nameof(Recruit), () => RecruitCore(speciesId, level, at, out id, moves, shiny), speciesId, level, at, moves, shiny);
        monsterId = id;
        return result;
    }

    /// <summary>
    /// A level below 1 throws, but an unknown species or a blocked spot is refused with a reason.
    /// The id is used up only after both checks pass.
    /// </summary>
    IntentResult RecruitCore(int speciesId, int level, Location at, out int monsterId, MoveSet? moves, bool shiny)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(level, 1);
        monsterId = -1;
        if (!Catalog.All.Any(s => s.Id == speciesId))
            return IntentResult.Refused(NoSuchSpeciesReason);
        var placed = CanPlaceNew(at);
        if (!placed.Ok) return placed;
        var monster = new OwnedMonster(nextMonsterId++, speciesId, level)
        {
            // Moves rolled elsewhere come in as they are; otherwise the species
            // picks its own joining moves.
            Moves = moves ?? Catalog.JoiningMoves(Catalog.ById(speciesId), level, learnRandom),
            Shiny = shiny,
        };
        monsters.Add(monster);
        Put(monster.Id, at);
        monsterId = monster.Id;
        return IntentResult.Done;
    }

    /// <summary>
    /// The spot a newly caught monster lands at when nowhere was asked for: bench first,
    /// then the board row by row, skipping spots already spoken for.
    /// </summary>
    public Location NextCatchSpot(IEnumerable<Location>? alreadyTaken = null)
    {
        var taken = alreadyTaken?.ToHashSet() ?? new HashSet<Location>();
        return Enumerable.Range(0, Limits.BenchSlots).Select(slot => (Location)new BenchLocation(slot))
            .Concat(from row in Enumerable.Range(0, BoardGeometry.RowsPerSide) from column in Enumerable.Range(0, BoardGeometry.Columns) select (Location)new BoardLocation(new Cell(column, row)))
            .First(at => MonsterAt(at) is null && !taken.Contains(at));
    }

    /// <summary>
    /// A caught or given monster, with its level, moves, giant and shine — the form most
    /// recruits take.
    /// </summary>
    public Location RecruitCaught(int speciesId, int level, MoveSet moves, out int monsterId, GiantSize giant = GiantSize.None, bool shiny = false) =>
        RecruitCaught(speciesId, level, moves, NextCatchSpot(), out monsterId, giant, shiny);

    /// <param name="at">Where to put it; the next free catch spot when it is off the bench, off our half, or taken.</param>
    public Location RecruitCaught(int speciesId, int level, MoveSet moves, Location at, out int monsterId, GiantSize giant = GiantSize.None, bool shiny = false)
    {
        // A board cell counts as usable when it is on our half; whether it is empty is checked on
        // the next line.
        var free = at is BenchLocation { Slot: var slot } ? slot >= 0 && slot < Limits.BenchSlots
            : at is BoardLocation { Cell.IsOnPlayerHalf: true } ? true
            : false;
        if (!free || MonsterAt(at) is not null) at = NextCatchSpot();
        var monster = new OwnedMonster(nextMonsterId++, speciesId, level) { Moves = moves, Giant = giant, Shiny = shiny };
        monsters.Add(monster);
        Put(monster.Id, at);
        monsterId = monster.Id;
        return at;
    }

    /// <summary>Whether a brand-new monster may be put at a spot.</summary>
    public IntentResult CanPlaceNew(Location at)
    {
        if (at is BenchLocation { Slot: var slot } && (slot < 0 || slot >= Limits.BenchSlots))
            return IntentResult.Refused(NoSuchSlotReason);
        if (at is BoardLocation { Cell: var cell } && !cell.IsOnPlayerHalf)
            return IntentResult.Refused(OffHalfReason);
        if (MonsterAt(at) is not null) return IntentResult.Refused(PlaceTakenReason);
        // The cap is on the board: a full board still takes a monster onto the bench.
        if (at is BoardLocation && board.Count >= Limits.BoardCapacity)
            return IntentResult.Refused(BoardFullReason);
        return IntentResult.Done;
    }

    /// <summary>Whether <c>MoveToCell</c>/<c>MoveToBench</c> would succeed, without
    /// doing anything, so the legality lives in one place.</summary>
    public IntentResult CanMove(int monsterId, Location to)
    {
        var from = LocationOf(monsterId);
        if (from is null) return IntentResult.Refused(NotInPartyReason);
        if (to is BenchLocation { Slot: var slot } && (slot < 0 || slot >= Limits.BenchSlots))
            return IntentResult.Refused(NoSuchSlotReason);
        if (to is BoardLocation { Cell: var cell } && !cell.IsOnPlayerHalf)
            return IntentResult.Refused(OffHalfReason);
        // Bench→board is the only move that adds a monster to the board.
        return from is BenchLocation && to is BoardLocation && MonsterAt(to) is null
                   && board.Count >= Limits.BoardCapacity
            ? IntentResult.Refused(BoardFullReason)
            : IntentResult.Done;
    }

    /// <summary>Puts a monster on the board. Fails off our half, or when the board is full.</summary>
    public IntentResult MoveToCell(int monsterId, Cell cell) => journal.Intent(nameof(MoveToCell), () => Move(monsterId, new BoardLocation(cell)), monsterId, cell);

    /// <summary>Puts a monster on the bench. Refused when the slot is off the end of the bench.</summary>
    public IntentResult MoveToBench(int monsterId, int slot) => journal.Intent(nameof(MoveToBench), () => Move(monsterId, new BenchLocation(slot)), monsterId, slot);

    /// <summary>
    /// Move both checks and acts, so calling MoveToCell or MoveToBench never depends on the caller
    /// having asked CanMove first.
    /// </summary>
    IntentResult Move(int monsterId, Location to)
    {
        var placed = CanMove(monsterId, to);
        if (!placed.Ok) return placed;
        var occupant = MonsterAt(to);
        // A move onto the monster's own spot succeeds and changes nothing.
        if (occupant != monsterId) Relocate(monsterId, LocationOf(monsterId)!, to, occupant);
        return IntentResult.Done;
    }

    /// <summary>XP to go before the next level — what a Rare Candy gives a monster.</summary>
    internal int XpToNextLevel(OwnedMonster monster) => Progression.XpToNext(monster.Level) - monster.Xp;

    /// <summary>
    /// Earns EXP. Every even level reached along the way runs <see cref="Draft"/> at once.
    /// </summary>
    public int AwardXp(int monsterId, int amount) => journal.Call(nameof(AwardXp), () => AwardXpCore(monsterId, amount), monsterId, amount);

    /// <summary>
    /// Each even level crossed in one award runs one draft, so going from level 3 to level 7 drafts
    /// at levels 4 and 6.
    /// </summary>
    int AwardXpCore(int monsterId, int amount)
    {
        // A negative amount throws rather than refuses; AwardXp is an internal step, not a
        // player's choice.
        ArgumentOutOfRangeException.ThrowIfNegative(amount);
        var monster = Find(monsterId) ?? throw new ArgumentException(NotInPartyReason, nameof(monsterId));
        var from = monster.Level;
        var gained = monster.AddXp(amount, Progression);
        for (var level = from + 1; level <= monster.Level; level++)
            if (level % 2 == 0) Draft(monster, level);
        return gained;
    }

    /// <summary>
    /// What the button asks for. Always succeeds once it can be afforded: more
    /// XP than <c>MaxLevel</c> exists for simply does nothing to the level,
    /// which is correct rather than an error worth refusing.
    /// </summary>
    public IntentResult BuyXp(int monsterId) => journal.Intent(nameof(BuyXp), () => BuyXpCore(monsterId), monsterId);

    /// <summary>
    /// Gold is taken only once the monster is known to exist. If the purchase cannot be paid for,
    /// no XP is given.
    /// </summary>
    IntentResult BuyXpCore(int monsterId)
    {
        if (Find(monsterId) is null) return IntentResult.Refused(NotInPartyReason);
        // This goes through the public TrySpendGold, so the spend is also sent to the journal
        // inside this intent.
        var affordable = TrySpendGold(Progression.XpPrice);
        if (affordable.Ok) AwardXp(monsterId, Progression.XpPerPurchase);
        return affordable;
    }

    /// <summary>
    /// Offers one newly reachable, unlearned move, picked at random. A free slot
    /// learns it on the spot; with the moveset full the offer waits in the
    /// monster. Either way the news waits for <see cref="TakeDraftNews"/>.
    /// </summary>
    internal void Draft(OwnedMonster monster, int level)
    {
        var offered = Catalog.Learnset(monster.SpeciesId)
            .Where(spell => spell.LearnLevel <= level)
            .Select(spell => spell.Id)
            .Where(id => !monster.Moves.Knows(id) && !monster.Available.Contains(id))
            .ToArray();
        if (offered.Length == 0) return;
        // The pick comes from learnRandom, so with the same seed a replayed run drafts the same
        // moves.
        var spellId = offered[learnRandom.NextInt(offered.Length)];
        // The lowest free slot is used, and -1 means all four slots are full.
        var free = Enumerable.Range(0, 4).FirstOrDefault(slot => monster.Moves[slot] is null, -1);
        if (free >= 0) { monster.Learn(spellId, free); news.Add(new DraftNews(monster.Id, spellId, null, free)); }
        else news.Add(new DraftNews(monster.Id, spellId, monster.Offer(spellId), null));
    }

    /// <summary>Hands over the draft news gathered since the last call, and forgets it.</summary>
    public IReadOnlyList<DraftNews> TakeDraftNews()
    {
        var taken = news.ToArray();
        news.Clear();
        return taken;
    }

    /// <summary>The player opened the monster's details: nothing's new any more.</summary>
    public void MarkMovesSeen(int monsterId) => journal.Call(nameof(MarkMovesSeen), () => MarkMovesSeenCore(monsterId), monsterId);

    void MarkMovesSeenCore(int monsterId)
    {
        var monster = Find(monsterId);
        if (monster is not null) monster.HasNewMoves = false;
    }

    IntentResult CanPut(OwnedMonster monster, string spellId, int slot)
    {
        if (slot is < 0 or >= 4) return IntentResult.Refused(NoSuchMoveSlotReason);
        if (monster.Moves.Knows(spellId)) return IntentResult.Refused(AlreadyKnownReason);
        return IntentResult.Done;
    }

    /// <summary>
    /// Teaches an offered move, putting aside whatever was in that slot: any
    /// slot 0–3.
    /// </summary>
    public IntentResult Learn(int monsterId, string spellId, int slot) => journal.Intent(nameof(Learn), () => LearnCore(monsterId, spellId, slot), monsterId, spellId, slot);

    IntentResult LearnCore(int monsterId, string spellId, int slot)
    {
        var monster = Find(monsterId);
        if (monster is null) return IntentResult.Refused(NotInPartyReason);
        if (!monster.Available.Contains(spellId)) return IntentResult.Refused(NotAvailableReason);
        var refused = CanPut(monster, spellId, slot);
        if (refused.Ok) monster.Learn(spellId, slot);
        return refused;
    }

    /// <summary>Whether the slot would take the move, without doing anything — the same pattern <c>CanMove</c> set.</summary>
    public IntentResult CanLearn(int monsterId, string spellId, int slot)
    {
        var monster = Find(monsterId);
        return monster is null ? IntentResult.Refused(NotInPartyReason) : CanPut(monster, spellId, slot);
    }

    /// <summary>Swaps two moves: order is the player's to set.</summary>
    public IntentResult SwapMoves(int monsterId, int a, int b) => journal.Intent(nameof(SwapMoves), () => SwapMovesCore(monsterId, a, b), monsterId, a, b);

    IntentResult SwapMovesCore(int monsterId, int a, int b)
    {
        var swapped = CanSwapMoves(monsterId, a, b);
        if (swapped.Ok) Find(monsterId)!.SwapMoves(a, b);
        return swapped;
    }

    /// <summary>Whether a swap would succeed — the editor dims Swap on a no without trying it.</summary>
    public IntentResult CanSwapMoves(int monsterId, int a, int b) => Find(monsterId) is null
        ? IntentResult.Refused(NotInPartyReason)
        : a is < 0 or >= 4 || b is < 0 or >= 4 ? IntentResult.Refused(NoSuchMoveSlotReason) : IntentResult.Done;

    /// <summary>Why a species cannot learn a move — one true sentence, phrased for the player.</summary>
    public static string CantLearnReason(string speciesName, string moveName) => speciesName + " can't learn " + moveName + ".";

    /// <summary>
    /// Spends the TM and teaches in one step: <see cref="CanLearnTm(int, string, int)"/> checks
    /// all of it first, so this either does both or refuses with the reason. A
    /// TM the species can't learn is refused before the inventory is ever
    /// looked at, so it stays where it was.
    /// </summary>
    public IntentResult LearnTm(int monsterId, string tmId, int slot) => journal.Intent(nameof(LearnTm), () => LearnTmCore(monsterId, tmId, slot), monsterId, tmId, slot);

    /// <summary>
    /// The check runs before any change, so the TM is removed, the move taught and the count raised
    /// together or not at all.
    /// </summary>
    IntentResult LearnTmCore(int monsterId, string tmId, int slot)
    {
        var ready = CanLearnTm(monsterId, tmId, slot);
        if (ready.Ok)
        {
            // Remove takes only the first copy, so one lesson uses exactly one of any duplicate
            // TMs.
            tms.Remove(tmId);
            Find(monsterId)!.Teach(TmLibrary[tmId].Spell.Id, slot);
            TmsLearntCount++;
        }
        return ready;
    }

    /// <summary>How many TMs have been taught this run.</summary>
    public int TmsLearntCount { get; private set; }

    /// <summary>
    /// The whole decision <c>LearnTm</c> makes, in one place: the monster, the
    /// TM, whether that species can learn it, whether it already knows it,
    /// whether the inventory holds it — in that order — and whether
    /// <c>CanPut</c> would take the slot.
    /// </summary>
    public IntentResult CanLearnTm(int monsterId, string tmId, int slot)
    {
        // The species and known-move checks come before the inventory check, so a TM the species
        // cannot learn is refused without it being owned.
        var monster = Find(monsterId);
        if (monster is null) return IntentResult.Refused(NotInPartyReason);
        var inventoryRefused = CanTakeTm(monster, tmId);
        return inventoryRefused.Ok ? CanPut(monster, TmLibrary[tmId].Spell.Id, slot) : inventoryRefused;
    }

    /// <summary>The inventory and species half of <c>CanLearnTm</c>.</summary>
    IntentResult CanTakeTm(OwnedMonster monster, string tmId)
    {
        if (!TmLibrary.TryGetValue(tmId, out var tm)) return IntentResult.Refused(NoSuchTmReason);
        if (!Catalog.CanLearnTm(monster.SpeciesId, tm.Spell.Id))
            return IntentResult.Refused(CantLearnReason(Catalog.ById(monster.SpeciesId).Name, tm.Spell.Name));
        if (monster.Moves.Knows(tm.Spell.Id)) return IntentResult.Refused(AlreadyKnownReason);
        return tms.Contains(tmId) ? IntentResult.Done : IntentResult.Refused(TmNotOwnedReason);
    }

    /// <summary>
    /// Whether the species can learn the TM's move, ignoring slots and
    /// inventory.
    /// </summary>
    public bool CanLearnTm(int monsterId, string tmId)
    {
        var monster = Find(monsterId);
        return monster is not null && TmLibrary.TryGetValue(tmId, out var tm) && Catalog.CanLearnTm(monster.SpeciesId, tm.Spell.Id);
    }

    /// <summary>Every monster the TM could teach — the board row by row, then the bench.</summary>
    public IReadOnlyList<OwnedMonster> WhoCanLearn(string tmId) => board.OrderBy(e => e.Key.Row).ThenBy(e => e.Key.Column).Select(e => e.Value)
        .Concat(bench.OfType<int>())
        .Where(id => CanLearnTm(id, tmId))
        .Select(id => Find(id)!)
        .ToArray();

    public IntentResult CanEvolve(int monsterId, int targetSpeciesId) => CheckEvolve(monsterId, targetSpeciesId, out _);

    /// <summary>
    /// The step a stone would take this monster through, or null when there is
    /// none: among the steps the stone and the monster's row allow, one that
    /// needs only this stone, then one whose main stone it is, then the first.
    /// </summary>
    public EvolutionStep? EvolutionByStone(int monsterId, ElementType stone)
    {
        var monster = Find(monsterId);
        if (monster is null) return null;
        var row = RowOf(monsterId);
        var steps = Catalog.ById(monster.SpeciesId).Evolutions
            .Where(e => e.StoneTypes.Contains(stone) && (row is null || e.Row is null || e.Row == row))
            .ToArray();
        return steps.Length <= 1
            ? steps.FirstOrDefault()
            : steps.FirstOrDefault(e => e.StoneTypes.All(type => type == stone))
              ?? steps.FirstOrDefault(e => e.StoneType == stone) ?? steps[0];
    }

    /// <summary>
    /// Row 0 is the back row and row 3 the front; rows 1 and 2 are the middle. Off the board there
    /// is no row.
    /// </summary>
    EvolutionRow? RowOf(int monsterId) => LocationOf(monsterId) is BoardLocation { Cell: var cell }
        ? cell.Row == 0 ? EvolutionRow.Back : cell.Row == 3 ? EvolutionRow.Front : EvolutionRow.Middle
        : null;

    /// <summary>
    /// Evolves a monster into the target species, paying the stones; a refusal
    /// says why.
    /// </summary>
    public IntentResult Evolve(int monsterId, int targetSpeciesId) => journal.Intent(nameof(Evolve), () => EvolveCore(monsterId, targetSpeciesId), monsterId, targetSpeciesId);

    /// <summary>
    /// Stones are paid only after CheckEvolve has passed, and the cost is worked out again from the
    /// same species and step, so the amount charged matches the amount checked.
    /// </summary>
    IntentResult EvolveCore(int monsterId, int targetSpeciesId)
    {
        var result = CheckEvolve(monsterId, targetSpeciesId, out var step);
        if (!result.Ok) return result;
        var (_, cost) = Progression.EvolutionCost(Catalog.ById(Find(monsterId)!.SpeciesId), step!);
        foreach (var (type, paid) in step!.StoneCosts(cost)) stones[type] = StonesOf(type) - paid;
        // Only the species id changes. The monster keeps its id, spot, level, XP, moves and
        // boosts.
        Find(monsterId)!.SpeciesId = targetSpeciesId; // levels, stats and moves all travel
        return result;
    }

    /// <summary>What /sell prints before it asks — the same figure <see cref="Sell"/> pays out.</summary>
    public int SellPrice(int monsterId)
    {
        var monster = Find(monsterId) ?? throw new ArgumentException(NotInPartyReason, nameof(monsterId));
        // A species with no tier entry is priced as tier 1.
        var tier = Tiers.GetValueOrDefault(monster.SpeciesId, 1);
        return Progression.SellPrice(tier, Catalog.ById(monster.SpeciesId).Stage, monster.Level);
    }

    /// <summary>
    /// Sells one monster for its <see cref="SellPrice"/>. The last monster
    /// standing can't be sold.
    /// </summary>
    public IntentResult Sell(int monsterId) => journal.Intent(nameof(Sell), () => SellCore(monsterId), monsterId);

    /// <summary>
    /// Price is read before removal, because SellPrice needs the monster to still be in the party.
    /// </summary>
    IntentResult SellCore(int monsterId)
    {
        var sellable = CanSell(monsterId);
        if (!sellable.Ok) return sellable;
        Gold += SellPrice(monsterId);
        RemoveFromParty(monsterId);
        return IntentResult.Done;
    }

    /// <summary>Takes a monster out of the party and frees its spot; shared by a sale and a release.</summary>
    void RemoveFromParty(int monsterId)
    {
        var monster = Find(monsterId)!;
        Clear(locations[monsterId]);
        locations.Remove(monsterId);
        monsters.Remove(monster);
    }

    /// <summary>Whether <see cref="Sell"/> would succeed — the last monster is never sold.</summary>
    public IntentResult CanSell(int monsterId)
    {
        if (Find(monsterId) is null) return IntentResult.Refused(NotInPartyReason);
        // The last-monster rule is shared by Sell, Release and SacrificeHerd.
        return monsters.Count == 1 ? IntentResult.Refused(LastMonsterReason) : IntentResult.Done;
    }

    /// <summary>Lets a monster go for nothing, under the same rule as a sale.</summary>
    internal IntentResult Release(int monsterId)
    {
        var released = CanSell(monsterId);
        if (!released.Ok) return released;
        RemoveFromParty(monsterId);
        return IntentResult.Done;
    }

    /// <summary>Trades a monster away for a new one of another species, in the same spot.</summary>
    internal IntentResult TradeAway(int monsterId, int speciesId, int level, out int newId)
    {
        newId = -1;
        var old = Find(monsterId);
        if (old is null || LocationOf(monsterId) is not { } at) return IntentResult.Refused(NotInPartyReason);
        if (!Catalog.All.Any(s => s.Id == speciesId)) return IntentResult.Refused(NoSuchSpeciesReason);
        Clear(at);
        locations.Remove(monsterId);
        monsters.Remove(old);
        var recruited = new OwnedMonster(nextMonsterId++, speciesId, level) { Moves = Catalog.JoiningMoves(Catalog.ById(speciesId), level, learnRandom) };
        monsters.Add(recruited);
        Put(recruited.Id, at);
        newId = recruited.Id;
        return IntentResult.Done;
    }

    /// <summary>The gold price of a TM, by its tier.</summary>
    public int TmSellPrice(string tmId)
    {
        if (!TmLibrary.TryGetValue(tmId, out var tm)) throw new ArgumentException(NoSuchTmReason, nameof(tmId));
        return Progression.TmSellPrice(tm.Tier);
    }

    /// <summary>
    /// Spends one TM out of the inventory for gold. The default price is
    /// <see cref="TmSellPrice"/>; a make-a-deal owner agrees a different one,
    /// passed here but paid by this same path — one TM leaves, gold arrives.
    /// </summary>
    public IntentResult SellTm(string tmId, int? price = null) => journal.Intent(nameof(SellTm), () => SellTmCore(tmId, price), tmId, price);

    IntentResult SellTmCore(string tmId, int? price)
    {
        if (!TmLibrary.ContainsKey(tmId)) return IntentResult.Refused(NoSuchTmReason);
        if (!tms.Contains(tmId)) return IntentResult.Refused(TmNotOwnedReason);
        Gold += price ?? TmSellPrice(tmId);
        tms.Remove(tmId);
        return IntentResult.Done;
    }

    /// <summary>
    /// Spends one stone to earn gold; the only refusal is
    /// <see cref="StoneNotOwnedReason"/>. A make-a-deal owner passes the
    /// agreed <paramref name="price"/>, paid by this same path.
    /// </summary>
    public IntentResult SellStone(ElementType type, int? price = null) => journal.Intent(nameof(SellStone), () => SellStoneCore(type, price), type, price);

    IntentResult SellStoneCore(ElementType type, int? price)
    {
        if (StonesOf(type) == 0) return IntentResult.Refused(StoneNotOwnedReason);
        Gold += price ?? Progression.StoneSellPrice(type);
        stones[type] = StonesOf(type) - 1;
        return IntentResult.Done;
    }

    /// <summary>Spends one stone for nothing.</summary>
    public IntentResult TakeStone(ElementType type) => journal.Intent(nameof(TakeStone), () => TakeStoneCore(type), type);

    IntentResult TakeStoneCore(ElementType type)
    {
        if (StonesOf(type) == 0) return IntentResult.Refused(StoneNotOwnedReason);
        stones[type] = StonesOf(type) - 1;
        return IntentResult.Done;
    }

    /// <summary>
    /// Spends one Potion out of the inventory for gold. Only "you have none" is
    /// a refusal.
    /// </summary>
    public IntentResult SellPotion() => journal.Intent(nameof(SellPotion), SellPotionCore);

    IntentResult SellPotionCore()
    {
        var result = TakePotion();
        if (result.Ok) Gold += Progression.PotionSellPrice;
        return result;
    }

    /// <summary>Spends one Potion for nothing.</summary>
    public IntentResult TakePotion() => journal.Intent(nameof(TakePotion), TakePotionCore);

    IntentResult TakePotionCore()
    {
        if (Potions == 0) return IntentResult.Refused(PotionNotOwnedReason);
        Potions--;
        return IntentResult.Done;
    }

    /// <summary>One Potion for free.</summary>
    public void GrantPotion() => journal.Call(nameof(GrantPotion), () => { Potions++; });

    /// <summary>Takes a TM out of the inventory for nothing; teaching one happens in <c>LearnTm</c>.</summary>
    public IntentResult TakeTm(string tmId) => journal.Intent(nameof(TakeTm), () => TakeTmCore(tmId), tmId);

    IntentResult TakeTmCore(string tmId)
    {
        if (!tms.Contains(tmId)) return IntentResult.Refused(TmNotOwnedReason);
        tms.Remove(tmId);
        return IntentResult.Done;
    }

    public void GrantGold(int amount) => journal.Call(nameof(GrantGold), () => GrantGoldCore(amount), amount);

    void GrantGoldCore(int amount)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(amount);
        Gold += amount;
    }
    public IntentResult TrySpendGold(int amount) => journal.Intent(nameof(TrySpendGold), () => TrySpendGoldCore(amount), amount);

    IntentResult TrySpendGoldCore(int amount)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(amount);
        if (Gold < amount) return IntentResult.Refused(NotEnoughGoldReason);
        Gold -= amount;
        return IntentResult.Done;
    }

    /// <summary>Buys <paramref name="count"/> more bench slots, up to 12 in all.</summary>
    public IntentResult BuyBenchSlots(int count) => journal.Intent(nameof(BuyBenchSlots), () => BuyBenchSlotsCore(count), count);

    /// <summary>
    /// The 12-slot cap is checked before paying, so gold is never spent on slots that could not be
    /// added.
    /// </summary>
    IntentResult BuyBenchSlotsCore(int count)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(count, 1);
        if (Limits.BenchSlots + count > PartyLimits.MaxBenchSlots) return IntentResult.Refused(BenchAtMaxReason);
        // Two slots at a price of 30 cost 60 in one spend, and both are added together.
        var paid = TrySpendGold(count * Progression.BenchSlotPrice);
        if (!paid.Ok) return paid;
        GrowBench(count);
        return IntentResult.Done;
    }

    /// <summary>
    /// Occupants keep their indexes, and the new slots at the end start empty. The array length and
    /// Limits.BenchSlots grow together.
    /// </summary>
    void GrowBench(int count)
    {
        var grown = new int?[bench.Length + count];
        Array.Copy(bench, grown, bench.Length);
        bench = grown;
        Limits = Limits with { BenchSlots = Limits.BenchSlots + count };
    }

    /// <summary>Gives stones of a type that has one.</summary>
    public void GrantStones(ElementType type, int count) => journal.Call(nameof(GrantStones), () => GrantStonesCore(type, count), type, count);

    /// <summary>
    /// Only element types that have a stone may be granted; any other throws, as it would be a bug,
    /// not a player choice.
    /// </summary>
    void GrantStonesCore(ElementType type, int count)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        if (!EvolutionRules.Gen1Types.Contains(type))
            throw new ArgumentOutOfRangeException(nameof(type), type, $"There is no {type} stone.");
        stones[type] = StonesOf(type) + count;
    }

    /// <summary>
    /// Plans paying a total of <paramref name="count"/> stones across the given
    /// types, drawing from the most-owned type first. Null when the party can't pay.
    /// </summary>
    internal IReadOnlyList<(ElementType Type, int Count)>? StonePlan(IReadOnlyList<ElementType> types, int count)
    {
        if (types.Sum(StonesOf) < count) return null;
        var plan = new List<(ElementType, int)>();
        var remaining = count;
        foreach (var type in types.OrderByDescending(StonesOf))
        {
            if (remaining == 0) break;
            var draw = Math.Min(StonesOf(type), remaining);
            if (draw > 0) { plan.Add((type, draw)); remaining -= draw; }
        }
        return plan;
    }

    internal void SpendStones(ElementType type, int count) => stones[type] = StonesOf(type) - count;

    /// <summary>A monster grows one size: none to Big, Big to Huge.</summary>
    internal void Grow(int monsterId)
    {
        // Huge is the largest size, and growing a Huge monster throws.
        var monster = Find(monsterId)!;
        monster.Giant = monster.Giant switch
        {
            GiantSize.None => GiantSize.Big,
            GiantSize.Big => GiantSize.Huge,
            _ => throw new InvalidOperationException("Huge can't grow any bigger."),
        };
    }

    /// <summary>Adds a TM to the inventory; the teaching itself happens in <c>LearnTm</c>.</summary>
    public IntentResult GrantTm(string tmId) => journal.Intent(nameof(GrantTm), () => GrantTmCore(tmId), tmId);

    IntentResult GrantTmCore(string tmId)
    {
        if (!TmLibrary.ContainsKey(tmId)) return IntentResult.Refused(NoSuchTmReason);
        tms.Add(tmId);
        return IntentResult.Done;
    }

    /// <summary>
    /// One check serves both CanEvolve and Evolve: the monster, that the target is one of its
    /// species' steps, then the row, the level and the stones, in that order. A refusal names the
    /// first rule that fails.
    /// </summary>
    IntentResult CheckEvolve(int monsterId, int targetSpeciesId, out EvolutionStep? step)
    {
        step = null;
        var monster = Find(monsterId);
        if (monster is null) return IntentResult.Refused(NotInPartyReason);
        var species = Catalog.ById(monster.SpeciesId);
        step = species.Evolutions.FirstOrDefault(e => e.TargetId == targetSpeciesId);
        if (step is null) return IntentResult.Refused($"{species.Name} cannot evolve into that.");
        // A row-bound step evolves only from that row of the board.
        if (step.Row is { } required)
        {
            // A monster on the bench has no row, so a row-bound step is refused with the Tyrogue
            // sentence.
            if (RowOf(monsterId) is not { } row) return IntentResult.Refused(TyrogueBenchReason);
            if (row != required) return IntentResult.Refused(
                $"{species.Name} becomes {Catalog.ById(step.TargetId).Name} only from the {required.ToString().ToLowerInvariant()} row.");
        }
        var (minLevel, cost) = Progression.EvolutionCost(species, step);
        if (monster.Level < minLevel) return IntentResult.Refused($"{species.Name} must reach level {minLevel} to evolve.");
        var stoneCosts = step.StoneCosts(cost);
        // Every stone the step needs is checked before any is spent, so EvolveCore never drives a
        // stone count below zero.
        if (stoneCosts.Any(c => StonesOf(c.Type) < c.Cost))
        {
            // Name every stone needed next to what the party has.
            var needs = string.Join(" and ", stoneCosts.Select(c => $"{c.Cost} {c.Type}"));
            var has = string.Join(" and ", stoneCosts.Select(c => $"{StonesOf(c.Type)} {c.Type}"));
            return IntentResult.Refused($"Evolving needs {needs} stones; you have {has}.");
        }
        return IntentResult.Done;
    }

    /// <summary>
    /// Moves the mover into a spot, and any monster already there trades places with it. The
    /// occupant is put in the mover's old spot before the mover is put in the target, so Put leaves
    /// each monster with exactly one location.
    /// </summary>
    void Relocate(int moverId, Location from, Location to, int? occupantId)
    {
        Clear(from);
        // Clearing the target first stops the occupant's old board cell or bench slot from still
        // pointing at it once it has moved.
        if (occupantId is { } pushed) { Clear(to); Put(pushed, from); }
        Put(moverId, to);
    }

    /// <summary>
    /// Writes both sides of the placement, the board or bench entry and the locations map, which
    /// must always agree. Callers clear the old spot first.
    /// </summary>
    void Put(int monsterId, Location to)
    {
        switch (to)
        {
            case BoardLocation { Cell: var cell }: board[cell] = monsterId; break;
            case BenchLocation { Slot: var slot }: bench[slot] = monsterId; break;
        }
        locations[monsterId] = to;
    }

    void Clear(Location at)
    {
        switch (at)
        {
            case BoardLocation { Cell: var cell }: board.Remove(cell); break;
            case BenchLocation { Slot: var slot }: bench[slot] = null; break;
        }
    }

    public IEnumerable<OwnedMonster> SameSpecies(int speciesId) => monsters.Where(monster => monster.SpeciesId == speciesId);
    public int CountSpecies(int speciesId) => SameSpecies(speciesId).Count();

    /// <summary>Releases the party's other monsters of the champion's species.</summary>
    internal IntentResult SacrificeHerd(int championId)
    {
        var champion = Find(championId)!;
        // A copy is taken because Release removes from the list being read.
        foreach (var monster in SameSpecies(champion.SpeciesId).ToList())
        {
            if (monster.Id == championId) continue;
            var released = Release(monster.Id);
            if (!released.Ok) return released;
        }
        return IntentResult.Done;
    }

    /// <summary>The inventory's slot order, null where a slot is empty.</summary>
    public IReadOnlyList<string?> Inventory => inventory;

    /// <summary>
    /// Keeps the slot order in step with the keys that are <paramref name="present"/>;
    /// the change is journaled only when the order actually moves.
    /// </summary>
    public void SyncInventory(IReadOnlyList<string> present)
    {
        var arranged = InventoryLayout.Arrange(inventory, present);
        if (!arranged.SequenceEqual(inventory))
            journal.Call(nameof(SyncInventory), () => inventory = arranged, string.Join("|", present));
    }

    /// <summary>
    /// /arrange: swaps slot <paramref name="from"/> with slot <paramref name="to"/>,
    /// padding with empty slots as needed.
    /// </summary>
    public IntentResult ArrangeInventory(int from, int to) => journal.Intent(nameof(ArrangeInventory), () => ArrangeInventoryCore(from, to), from, to);

    /// <summary>
    /// Slots past the end are padded with empty entries before the swap. Trim then takes away
    /// whatever padding the swap left unused.
    /// </summary>
    IntentResult ArrangeInventoryCore(int from, int to)
    {
        var refused = CanArrangeInventory(from, to);
        if (refused.Ok)
        {
            while (inventory.Count <= to) inventory.Add(null);
            (inventory[from], inventory[to]) = (inventory[to], inventory[from]);
            InventoryLayout.Trim(inventory);
        }
        return refused;
    }

    /// <summary>/sort: a fresh layout of exactly <paramref name="present"/>'s keys, in their order.</summary>
    public IntentResult SortInventory(IReadOnlyList<string> present) => journal.Intent(
        nameof(SortInventory), () => { inventory = present.Cast<string?>().ToList(); return IntentResult.Done; }, string.Join("|", present));

    /// <summary>Whether <see cref="ArrangeInventory"/> would take these slots.</summary>
    public IntentResult CanArrangeInventory(int from, int to) => from < 0 || from >= inventory.Count || inventory[from] is null
               || to < 0 || to >= InventoryLayout.MaxSlots || to == from
        ? IntentResult.Refused(NothingThereReason)
        : IntentResult.Done;

    /// <summary>
    /// Writes the whole party as JSON for ReadSnapshot to read back. Zero counts, no giant size, no
    /// shine and no herd are left out, which keeps the file small, and each one reads back as its
    /// default.
    /// </summary>
    internal JsonObject WriteSnapshot()
    {
        var stoneOut = new JsonObject();
        foreach (var type in Enum.GetValues<ElementType>().Where(t => StonesOf(t) > 0))
            stoneOut[type.ToString()] = StonesOf(type);
        var list = new JsonArray();
        foreach (var m in monsters)
        {
            var entry = new JsonObject
            {
                ["id"] = m.Id,
                ["species"] = m.SpeciesId,
                ["level"] = m.Level,
                ["xp"] = m.Xp,
                ["moves"] = OfferJson.Moves(m.Moves),
                ["available"] = SaveJson.Strings(m.Available),
                ["new"] = m.HasNewMoves,
                ["at"] = SaveJson.Location(locations[m.Id]),
                ["vitamins"] = VitaminCounts(m.Vitamins),
                ["giant"] = m.Giant == GiantSize.None ? null : m.Giant.ToString(),
                ["shiny"] = m.Shiny ? true : null,
                ["herd"] = m.HerdPermille > 0 ? m.HerdPermille : null,
            };
            // castCuts is written only when some slot has a cut, so a save without it means no
            // cuts at all.
            if (Enumerable.Range(0, 4).Any(slot => m.CastCut(slot) > 0))
                entry["castCuts"] = SaveJson.Ints(Enumerable.Range(0, 4).Select(m.CastCut));
            list.Add(entry);
        }
        var root = new JsonObject
        {
            ["gold"] = Gold,
            ["benchSlots"] = Limits.BenchSlots,
            ["potions"] = Potions,
            ["stones"] = stoneOut,
            ["vitamins"] = VitaminCounts(VitaminsOf),
            ["ethers"] = EtherCounts(EthersOf),
            ["rareCandies"] = rareCandies,
            ["tms"] = SaveJson.Strings(tms),
            ["inventory"] = InventoryJson(),
            ["tmsLearnt"] = TmsLearntCount,
            ["nextId"] = nextMonsterId,
            ["monsters"] = list,
        };
        return root;
    }

    /// <summary>
    /// Empty slots are written as JSON null so the slot positions survive a save.
    /// </summary>
    JsonArray InventoryJson() => new JsonArray(inventory.Select(key => (JsonNode?)(key is not null ? JsonValue.Create(key) : null)).ToArray());

    static JsonObject VitaminCounts(Func<Vitamin, int> countOf)
    {
        var obj = new JsonObject();
        foreach (var kind in Enum.GetValues<Vitamin>().Where(k => countOf(k) > 0))
            obj[kind.ToString()] = countOf(kind);
        return obj;
    }

    static JsonObject EtherCounts(Func<EtherKind, int> countOf)
    {
        var obj = new JsonObject();
        foreach (var kind in Enum.GetValues<EtherKind>().Where(k => countOf(k) > 0))
            obj[kind.ToString()] = countOf(kind);
        return obj;
    }

    /// <summary>
    /// Rebuilds the party from a save, trusting nothing in it. Counts are floored at zero, bench
    /// size is clamped between the current size and 12, unknown stones, vitamins, ethers, TMs,
    /// species and moves are dropped, and a monster whose id repeats is skipped.
    /// </summary>
    internal void ReadSnapshot(JsonObject o, SaveIds ids)
    {
        Gold = Math.Max(0, SaveJson.Int(o, "gold"));
        // The bench never shrinks on load. With a current size of 5, a saved 3 stays 5, a saved 20
        // becomes 12, and a missing value keeps 5.
        var savedSlots = Math.Clamp(SaveJson.Int(o, "benchSlots", Limits.BenchSlots), Limits.BenchSlots, PartyLimits.MaxBenchSlots);
        // Growing before any monster is read lets a saved bench spot past the starting size pass
        // Fits.
        if (savedSlots > Limits.BenchSlots) GrowBench(savedSlots - Limits.BenchSlots);
        Potions = Math.Max(0, SaveJson.Int(o, "potions"));
        TmsLearntCount = Math.Max(0, SaveJson.Int(o, "tmsLearnt"));
        rareCandies = Math.Max(0, SaveJson.Int(o, "rareCandies"));
        // Only element types that have a stone are kept, the same rule GrantStones enforces.
        if (SaveJson.Obj(o, "stones") is { } stoneObj)
            foreach (var (key, count) in stoneObj)
                if (SaveJson.Enum<ElementType>(key) is { } stone && EvolutionRules.Gen1Types.Contains(stone) && SaveJson.Int(count) > 0)
                    stones[stone] = SaveJson.Int(count);

        if (SaveJson.Obj(o, "vitamins") is { } vits)
            foreach (var (key, count) in vits)
                if (SaveJson.Enum<Vitamin>(key) is { } kind && SaveJson.Int(count) > 0) vitamins[kind] = SaveJson.Int(count);
        if (SaveJson.Obj(o, "ethers") is { } eths)
            foreach (var (key, count) in eths)
                if (SaveJson.Enum<EtherKind>(key) is { } kind && SaveJson.Int(count) > 0) ethers[kind] = SaveJson.Int(count);

        tms.AddRange(SaveJson.Strings(SaveJson.Arr(o, "tms")).Select(ids.Tm).OfType<string>());

        // A slot that is not a JSON string reads as empty, so a damaged entry leaves a gap and the
        // other slots keep their places.
        inventory = SaveJson.Arr(o, "inventory").Select(slot => (slot as JsonValue)?.TryGetValue<string>(out var key) == true ? key : null).ToList();
        InventoryLayout.Trim(inventory);

        // Monsters are read in file order, so when two claim one spot the first keeps it and the
        // later one goes to the next free bench slot.
        foreach (var node in SaveJson.Arr(o, "monsters").OfType<JsonObject>())
        {
            if (ids.Species(node["species"]) is not { } speciesId) continue;
            // A second monster with an id already read is dropped whole, so the locations map and
            // Find stay one-to-one.
            if (node["id"] is not JsonValue valueId || !valueId.TryGetValue<int>(out var id) || Find(id) is not null) continue;
            var at = SaveJson.Location(node["at"]);
            // A spot that is missing, off our half, past the bench or already taken falls back to
            // the first empty bench slot. When the bench is full too, the monster is dropped
            // rather than overfilling it.
            if (at is null || !Fits(at))
            {
                var open = Array.IndexOf(bench, null as int?);
                if (open < 0) continue;
                at = new BenchLocation(open);
            }
            var moves = node["moves"] as JsonArray;
            // The constructor gets a level of at least 1. Restore then gets the raw saved level,
            // so any range rule for it lies in OwnedMonster.
            var monster = new OwnedMonster(id, speciesId, Math.Max(1, SaveJson.Int(node, "level", 1)))
            {
                Moves = ids.Moves(moves, speciesId),
            };
            monster.Restore(SaveJson.Int(node, "level", 1), SaveJson.Int(node, "xp"),
                SaveJson.Strings(SaveJson.Arr(node, "available")).Select(ids.Move).OfType<string>(), SaveJson.Bool(node, "new"));
            // Cast cuts are kept only when at least one saved move is still known, because a cut
            // belongs to a move slot.
            var knowsMove = moves is not null && moves.Any(slot => ids.Move(SaveJson.Str(slot)) is not null);
            var cuts = node["castCuts"] as JsonArray ?? SaveJson.Arr(node, "restCuts"); // restCuts: an older save's name for castCuts
            monster.RestoreBoosts(ReadVitamins(node), knowsMove ? SaveJson.Ints(cuts).ToArray() : []);
            monster.Giant = SaveJson.Enum<GiantSize>(SaveJson.Str(node, "giant")) ?? GiantSize.None;
            monster.Shiny = SaveJson.Bool(node, "shiny");
            monster.RestoreHerd(SaveJson.Int(node, "herd"));
            monsters.Add(monster);
            Put(id, at);
        }

        // Sorting by id gives the same party order however the file listed the monsters.
        monsters.Sort((a, b) => a.Id.CompareTo(b.Id));
        // The next id is past every loaded id even when the saved nextId is lower or missing. With
        // ids 0, 4 and 7 and nextId 3, it becomes 8, so a new recruit can never reuse an id.
        nextMonsterId = Math.Max(SaveJson.Int(o, "nextId"), monsters.Count == 0 ? 0 : monsters.Max(m => m.Id) + 1);
    }
    /// <summary>
    /// A spot is usable on load when it is on our half or inside the current bench, and nothing has
    /// been put there yet.
    /// </summary>
    bool Fits(Location at) => at switch
    {
        BenchLocation { Slot: var slot } => slot >= 0 && slot < Limits.BenchSlots && bench[slot] is null,
        BoardLocation { Cell: var cell } => cell.IsOnPlayerHalf && !board.ContainsKey(cell),
        _ => false,
    };
    /// <summary>
    /// Reads a monster's saved vitamin counts, dropping unknown kinds. Counts are stored as read.
    /// </summary>
    static Dictionary<Vitamin, int> ReadVitamins(JsonObject m)
    {
        var vitamins = new Dictionary<Vitamin, int>();
        if (SaveJson.Obj(m, "vitamins") is { } obj)
            foreach (var (key, count) in obj)
                if (SaveJson.Enum<Vitamin>(key) is { } kind) vitamins[kind] = SaveJson.Int(count);
        return vitamins;
    }
}
