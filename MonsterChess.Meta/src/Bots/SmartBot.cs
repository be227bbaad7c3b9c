/*
 * Drives a greedy playtest player over a Party and a RoguelikeRun. It picks the next map node,
 * scores shop offers, and handles visitors and the collector. Arrange prepares the party between
 * fights: it learns spells, teaches TMs, evolves, then places monsters on the board. Most party
 * and run changes go through BotIntent.Require with a short label, usually after a matching Can*
 * check. MonsterValue supplies the shared ranking and type tests that most decisions rest on.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Bots;

/// <summary>
/// A greedy player, for playtests: useful, not optimal. It values, arranges, learns, evolves and picks routes; it reads
/// tags and stats — never a species id — so a new content bundle needs no change here.
/// </summary>
public static class SmartBot
{
    /// <summary>
    /// Node preference by hp state. A kind missing from an order gets -1 from Array.IndexOf, so it
    /// sorts ahead of every listed kind.
    /// </summary>
    private static readonly NodeKind[] HealthyOrder = [NodeKind.Boss, NodeKind.Elite, NodeKind.Wild];
    private static readonly NodeKind[] HurtOrder = [NodeKind.Boss, NodeKind.Wild, NodeKind.Elite];

    /// <summary>
    /// Row preferences for Layout, tried in this order. Non-attackers start at row 3 and attackers
    /// at row 1.
    /// </summary>
    private static readonly int[] FrontRows = [3, 2, 1];
    private static readonly int[] BackRows = [1, 0, 2];
    /// <summary>
    /// Columns tried from the middle outward within a row, so a lone monster in a row sits at
    /// column 3.
    /// </summary>
    private static readonly int[] CentreOut = [3, 2, 4, 1, 5, 0, 6];

    /// <summary>Walks to a boss first; then to an elite while healthy, or to a wild node while hurt.</summary>
    internal static MapNode ChooseNode(IReadOnlyList<MapNode> reachable, int hp)
    {
        // Exactly 10 hp already counts as hurt. Ties of kind go to the lowest Id, and First throws
        // on an empty list.
        var order = hp > 10 ? HealthyOrder : HurtOrder;
        return reachable.OrderBy(n => Array.IndexOf(order, n.Kind)).ThenBy(n => n.Id).First();
    }

    /// <summary>
    /// Offer weights. A needed stone scores near 1000, far above any amulet, which at most adds the
    /// board count to 100.
    /// </summary>
    private const int NeededStoneScore = 1000;
    private const int MatchingAmuletScore = 100;
    private const int AllTypesAmuletScore = 50;
    private const int GoldAmuletScore = 40;
    private const int XpAmuletScore = 45;
    private const int HeartAmuletScore = 30;
    private const int HurtHeartAmuletScore = 70;
    private const int BankAmuletScore = 35;
    private const int CatchAmuletScore = 60;
    private const int ShinyAmuletScore = 5;

    /// <summary>The hp a visitor's cost must leave for the visitor to be taken.</summary>
    internal const int VisitorHpMargin = 6;

    private const int HealerHpMargin = 5;

    /// <summary>Takes the best offer for the party. The stone it lacks; then amulets matching its monsters; then a tm it can teach.</summary>
    internal static int ChooseOffer(Party party, IReadOnlyList<Offer> offers, IReadOnlyDictionary<string, AmuletSpec> amulets, int hp = 20)
    {
        // Needed stones are computed once from the current board. Their order sets their priority.
        var board = MonsterValue.OnBoard(party);
        var needed = MonsterValue.NeededStones(party, board);
        var best = 0;
        var bestScore = int.MinValue;
        for (var i = 0; i < offers.Count; i++)
        {
            // A needed stone at index 2 scores 998. An unneeded stone or a learnable TM scores the
            // number of board monsters of its type, and a TM adds its tier.
            var score = offers[i] switch
            {
                AmuletOffer o => AmuletScore(party, board, amulets[o.AmuletId], hp),
                StoneOffer o => needed.Contains(o.Type) ? NeededStoneScore - needed.ToList().IndexOf(o.Type) : CountOfType(party, board, o.Type),
                TmOffer o => party.WhoCanLearn(o.TmId).Count == 0 ? 0 : CountOfType(party, board, party.TmLibrary[o.TmId].Spell.Type) + party.TmLibrary[o.TmId].Tier,
                _ => 0,
            };
            // The strict comparison keeps the earliest offer on ties. With no offers, index 0 is
            // returned.
            if (score > bestScore) { best = i; bestScore = score; }
        }
        return best;
    }

    /// <summary>
    /// A typed stat amulet scores 100 plus the number of matching board monsters, so 3 matches give
    /// 103 and none gives 0. That arm must precede the untyped UnitStatModifier arm. The heart
    /// amulet is worth more once hp is 10 or less.
    /// </summary>
    private static int AmuletScore(Party party, IReadOnlyList<OwnedMonster> board, AmuletSpec amulet, int hp)
        => amulet.Modifier switch
        {
            UnitStatModifier { Types: { } t } => Matching(party, board, t) is var m && m > 0 ? MatchingAmuletScore + m : 0,
            UnitStatModifier => AllTypesAmuletScore,
            GoldPerBattleModifier => GoldAmuletScore,
            XpPerBattleModifier => XpAmuletScore,
            HpPerWinModifier => hp <= 10 ? HurtHeartAmuletScore : HeartAmuletScore,
            InterestCapModifier => BankAmuletScore,
            CatchChanceModifier => CatchAmuletScore,
            ShinyChanceModifier => ShinyAmuletScore,
            _ => 0,
        };

    /// <summary>
    /// Each board monster counts once, however many of the listed types it has.
    /// </summary>
    private static int Matching(Party party, IReadOnlyList<OwnedMonster> board, IReadOnlyList<ElementType> types)
        => board.Count(s => types.Any(t => MonsterValue.HasType(party, s, t)));

    private static int CountOfType(Party party, IReadOnlyList<OwnedMonster> board, ElementType type)
        => board.Count(s => MonsterValue.HasType(party, s, type));

    /// <summary>
    /// Natural spells are learned before TMs, so TMs compete only for slots still weak afterwards.
    /// Evolving comes before Place, so placement ranks the monsters as they stand after evolving.
    /// </summary>
    internal static void Arrange(Party party)
    {
        LearnAll(party);
        LearnTms(party);
        EvolveAll(party);
        Place(party);
    }

    internal static void LearnAll(Party party)
    {
        foreach (var monster in party.Monsters)
        {
            var species = party.Catalog.ById(monster.SpeciesId);
            // Learns one spell at a time and re-asks after each learn, because the moves just
            // changed.
            while (BestImprovement(party, species, monster) is var (spell, slot))
                BotIntent.Require(party.Learn(monster.Id, spell, slot), "learn");
        }
    }

    private static (string Spell, int Slot)? BestImprovement(Party party, Species species, OwnedMonster monster)
    {
        var catalog = party.Catalog;
        // Tries available spells best first and returns the first one that has a usable slot.
        foreach (var candidate in SpeciesCatalog.OrderBest(species, monster.Available.Select(id => catalog.Spells[id])))
            if (Placement(party, species, monster, candidate) is { } slot)
                return (candidate.Id, slot);
        return null;
    }

    private static int? Placement(Party party, Species species, OwnedMonster monster, SpellSpec candidate)
    {
        // A known spell never goes into a second slot.
        if (monster.Moves.Knows(candidate.Id))
            return null;
        var slots = Enumerable.Range(0, 4).ToArray();
        // Casting to int? lets FirstOrDefault return null when no slot is empty, instead of 0,
        // which is a real slot.
        var empty = slots.Cast<int?>().FirstOrDefault(s => monster.Moves[s!.Value] is null);
        if (empty is not null)
            return empty;
        // With all four slots full, the weakest known spell by OrderBest is the only one ever
        // offered for replacement.
        var weakestId = SpeciesCatalog.OrderBest(species, slots.Select(s => party.Catalog.Spells[monster.Moves[s]!])).Last().Id;
        var slot = slots.First(s => monster.Moves[s] == weakestId);
        // The slot is returned only if the candidate ranks above that weakest spell.
        return Outranks(party.Catalog, species, candidate, monster.Moves[slot]) ? slot : null;
    }

    /// <summary>
    /// An empty slot always counts as outranked. Otherwise the candidate must come first when the
    /// pair is ordered.
    /// </summary>
    private static bool Outranks(SpeciesCatalog catalog, Species species, SpellSpec candidate, string? current)
        => current is null || SpeciesCatalog.OrderBest(species, [candidate, catalog.Spells[current]]).First() == candidate;

    internal static void LearnTms(Party party)
    {
        // Walks a snapshot of the inventory, so calls made in the loop don't affect the
        // enumeration.
        foreach (var tmId in party.InventoryTms.ToArray())
        {
            var tm = party.TmLibrary[tmId];
            var candidates = MonsterValue.Ranked(party)
                .Select(monster => (monster, slot: Placement(party, party.Catalog.ById(monster.SpeciesId), monster, tm.Spell)))
                .Where(c => c.slot is { } s && party.CanLearnTm(c.monster.Id, tmId, c.slot.Value).Ok);
            // Board monsters come first, then those sharing the TM's spell type. The stable sort
            // keeps the Ranked order within ties.
            var buyer = candidates
                .OrderByDescending(c => party.LocationOf(c.monster.Id) is BoardLocation)
                .ThenByDescending(c => MonsterValue.HasType(party, c.monster, tm.Spell.Type))
                .Select(c => (c.monster, c.slot))
                .FirstOrDefault();
            // With no candidate, the default tuple has a null monster and nothing is taught.
            if (buyer.monster is not null)
                BotIntent.Require(party.LearnTm(buyer.monster.Id, tmId, buyer.slot!.Value), "learn tm");
        }
    }

    internal static void EvolveAll(Party party)
    {
        // Evolves one monster per pass and then rescans from the top, since an evolution changes
        // species and ranking. The loop stops once no monster can evolve.
        while (TryEvolveOne(party)) { }
    }

    private static bool TryEvolveOne(Party party)
    {
        foreach (var monster in MonsterValue.Ranked(party))
            foreach (var step in party.Catalog.ById(monster.SpeciesId).Evolutions)
                if (party.CanEvolve(monster.Id, step.TargetId).Ok)
                { BotIntent.Require(party.Evolve(monster.Id, step.TargetId), "evolve"); return true; }
        return false;
    }

    internal static void Place(Party party)
    {
        // The top-ranked monsters, up to board capacity, are the ones meant to be on the board.
        IReadOnlyList<OwnedMonster> chosen = MonsterValue.Ranked(party).Take(party.Limits.BoardCapacity).ToArray();
        var stays = chosen.Select(s => s.Id).ToHashSet();

        // Visits board cells in order of occupant id. Each cell held by an unchosen monster is
        // handed to the first chosen monster still on the bench.
        foreach (var pair in party.Board.OrderBy(p => p.Value).ToArray())
            if (!stays.Contains(pair.Value))
            {
                var incoming = chosen.First(s => party.LocationOf(s.Id) is BenchLocation);
                BotIntent.Require(party.MoveToCell(incoming.Id, pair.Key), "swap in");
            }

        // Any chosen monster still benched then goes to the first empty cell.
        foreach (var monster in chosen)
            if (party.LocationOf(monster.Id) is BenchLocation)
                BotIntent.Require(party.MoveToCell(monster.Id, FirstEmptyCell(party)), "place");

        // After the chosen set is on the board, each monster is moved to its Layout cell.
        foreach (var (monster, cell) in Layout(party, chosen))
            BotIntent.Require(party.MoveToCell(monster.Id, cell), "arrange");

        // The best-ranked monster left on the bench goes to the training slot.
        if (MonsterValue.Ranked(party).FirstOrDefault(m => party.LocationOf(m.Id) is BenchLocation) is { } trained)
            BotIntent.Require(party.MoveToBench(trained.Id, party.Progression.TrainingSlot), "train");
    }

    private static IReadOnlyList<(OwnedMonster Monster, Cell Cell)> Layout(Party party, IReadOnlyList<OwnedMonster> chosen)
    {
        var taken = new HashSet<Cell>();
        var layout = new List<(OwnedMonster, Cell)>();
        foreach (var monster in chosen)
        {
            // Attacking archetypes prefer back rows and all others front rows. Two non-attackers
            // land on (3,3) then (2,3).
            var rows = party.Catalog.ById(monster.SpeciesId).Archetype == Archetype.Attacking ? BackRows : FrontRows;
            var cell = rows.SelectMany(row => CentreOut.Select(column => new Cell(column, row))).First(c => !taken.Contains(c));
            taken.Add(cell);
            layout.Add((monster, cell));
        }
        return layout;
    }

    private static Cell FirstEmptyCell(Party party)
    {
        // Scans row 0 first, left to right. It throws when every cell on the player's half is
        // occupied.
        for (var row = 0; row < BoardGeometry.RowsPerSide; row++)
            for (var column = 0; column < BoardGeometry.Columns; column++)
            {
                var cell = new Cell(column, row);
                if (!party.Board.ContainsKey(cell))
                    return cell;
            }
        throw new InvalidOperationException("The player's half has no empty cell.");
    }

    // ------------------------------------------------------------------
    // Visitors and the trader.
    // ------------------------------------------------------------------

    internal static void UseVisitor(RoguelikeRun run)
    {
        if (run.Visitor is not { } visitor)
            return;
        // Stone visitors skip the hp check. With 10 hp and a cost of 5 hp, 5 is below the margin
        // of 6, so the visitor is left.
        if (visitor.Accepts != EventAccepts.Stones && run.Hp - (visitor.Cost?.Hp ?? 0) < VisitorHpMargin)
            return;                       // repeating, so it will still be there after a fight
        var party = run.Party;
        switch (visitor.Accepts)
        {
            // This case must precede the general Monster case, because it matches only a visitor
            // whose sole outcome is a giant.
            case EventAccepts.Monster when visitor.Outcomes is [GiantOutcome]:
            {
                // The giant takes the highest-level board monster it has a price for.
                if (MonsterValue.OnBoard(party)
                    .Where(m => run.GiantMakerPrice(m.Id) is not null && run.CanGiveMonster(m.Id).Ok)
                    .OrderByDescending(m => m.Level).ThenBy(m => m.Id).FirstOrDefault() is { } given)
                    BotIntent.Require(run.GiveMonster(given.Id, out _), "give monster");
                break;
            }

            // Only the top-level board monster is checked. If it can't be given, no other monster
            // is tried.
            case EventAccepts.Monster:
                // The highest-level monster on the board is given.
                if (MonsterValue.OnBoard(party).OrderByDescending(m => m.Level).ThenBy(m => m.Id).FirstOrDefault() is { } sacrifice
                    && run.CanGiveMonster(sacrifice.Id).Ok)
                    BotIntent.Require(run.GiveMonster(sacrifice.Id, out _), "give monster");
                break;

            case EventAccepts.Nothing:
            {
                // IndexOf(null) finds the first free bench slot, or -1 when the bench is full.
                var empty = party.Bench.ToList().IndexOf(null);
                if (empty >= 0 && run.CanTakeVisitor(new BenchLocation(empty)).Ok)
                    BotIntent.Require(run.TakeVisitor(new BenchLocation(empty), out _), "take visitor");
                break;
            }

            case EventAccepts.Stones:
                UseStonesVisitor(run, visitor, party);
                break;

            case EventAccepts.Crafter:
                if (run.CanTakeDeal().Ok)
                    BotIntent.Require(run.TakeDeal(out _), "take the crafter's deal");
                break;
        }
    }

    private static void UseStonesVisitor(RoguelikeRun run, EventSpec visitor, Party party)
    {
        // Puts up to eight kinds of stone into the slots, the most plentiful first.
        var types = Enum.GetValues<ElementType>().Where(t => party.StonesOf(t) > 0).OrderByDescending(party.StonesOf).Take(8).ToArray();
        // Slot numbers follow the sorted order, and each slot receives the whole stock of its
        // type.
        for (var slot = 0; slot < types.Length; slot++)
            BotIntent.Require(run.PutStones(slot, types[slot], party.StonesOf(types[slot])), "put stones");

        // A healer is not paid while hp is still high.
        if (!(visitor.Outcomes is [HpOutcome] && run.Hp > 15) && run.CanPayStoneSlots().Ok)
            BotIntent.Require(run.PayStoneSlots(out _), "pay stone slots");
        else
            run.ClearStoneSlots();
    }

    /// <summary>
    /// Accepting the collector takes priority. Otherwise, while trading, the lowest-level monster
    /// in the collector's line is traded, with ties going to the lowest Id.
    /// </summary>
    internal static void UseCollector(RoguelikeRun run)
    {
        if (run.CanAcceptCollector().Ok)
            BotIntent.Require(run.AcceptCollector(), "accept collector");
        else if (run.CollectorTrading &&
                 run.Party.Monsters.Where(m => run.InCollectorLine(m.Id)).OrderBy(m => m.Level).ThenBy(m => m.Id).FirstOrDefault() is { } monster)
            BotIntent.Require(run.TradeWithCollector(monster.Id, out _), "trade with collector");
    }
}
