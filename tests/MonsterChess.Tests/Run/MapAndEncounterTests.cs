/*
 * Tests the map generator and the encounter generator on shaped maps and the shipped data. Map
 * tests generate a map from a MapShape and a DeterministicRandom and check ids, floors, lanes,
 * links and node kinds. Encounter tests go through Roll, which fixes every Generate argument not
 * under test, then compare the rolled units with what Build and Grown make of them for battle.
 * Mimic, lured and herd squads each get their own test.
 */
using MonsterChess.Content;
using MonsterChess.Meta;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Run;

public class MapAndEncounterTests
{
    // -- Map generator ---------------------------------------------------

    private static readonly MapShape Wavy = new([1, 2, 4, 2, 3, 1], FirstEliteFloor: 2, WildWeight: 1, EliteWeight: 1);

    /// <summary>
    /// Runs on the standard shape and on Wavy, whose widths rise and fall, so the lane and link
    /// rules are tried on growing and shrinking floors.
    /// </summary>
    [Theory]
    [InlineData(false, 1UL)]
    [InlineData(true, 5UL)]
    public void MapIsLaidOutByItsShape(bool wavy, ulong seed)
    {
        var shape = wavy ? Wavy : MapShape.Standard;
        var map = MapGenerator.Generate(3, shape, new DeterministicRandom(seed));
        var nodes = map.Nodes;

        // Ids are list indexes, floor by floor and lane by lane; each floor is as wide as the shape says.
        Assert.Equal(Enumerable.Range(0, nodes.Count), nodes.Select(n => n.Id));
        // Sorting by floor then lane must leave the list unchanged, which proves the generator
        // emits nodes in that order.
        Assert.Equal(nodes.OrderBy(n => n.Floor).ThenBy(n => n.Lane), nodes);
        // Floors count from 1; the expected widths are the shape's widths plus a boss floor of
        // width 1, so Wavy gives 1, 2, 4, 2, 3, 1, 1 over floors 1 to 7.
        Assert.Equal([.. shape.FloorWidths, 1], Enumerable.Range(1, shape.BossFloor).Select(f => map.NodesOnFloor(f).Count));
        // A node's lane is its index within its own floor's list.
        Assert.All(nodes, n => Assert.Equal(n.Lane, map.NodesOnFloor(n.Floor).ToList().IndexOf(n)));

        // The boss stands alone, last, on the floor after the ordinary ones.
        Assert.Equal(NodeKind.Boss, nodes[^1].Kind);
        Assert.Equal(shape.BossFloor, map.BossFloor);
        Assert.Single(nodes, n => n.Kind == NodeKind.Boss);
        Assert.Empty(nodes[^1].Next);

        // Links lead forward to the next floor, ascending; nobody is stranded.
        foreach (var node in nodes.SkipLast(1))
        {
            Assert.NotEmpty(node.Next);
            Assert.Equal(node.Next.Order(), node.Next);
            // Each target sits on the very next floor, so no link skips a floor or points back.
            Assert.All(node.Next, id => Assert.True(id > node.Id && map.Node(id).Floor == node.Floor + 1));
        }
        // Every node above floor 1 has at least one incoming link, so each can be reached.
        Assert.All(nodes.Where(n => n.Floor > 1), n => Assert.Contains(nodes, p => p.Next.Contains(n.Id)));

        // No two links between the same floors cross.
        var links = nodes.SelectMany(n => n.Next.Select(id => (From: n, To: map.Node(id)))).ToArray();
        // Links leaving the same floor are compared by source lane: if b starts right of a, it
        // must land at or right of a's target, or the two would cross; equal target lanes are
        // allowed.
        foreach (var a in links)
            foreach (var b in links.Where(b => b.From.Floor == a.From.Floor && b.From.Lane > a.From.Lane))
                Assert.True(b.To.Lane >= a.To.Lane, $"{a.From.Id}->{a.To.Id} crosses {b.From.Id}->{b.To.Id}");
    }

    /// <summary>
    /// Each row fixes the one kind an ordinary node past the wild floors may take: only wild weight
    /// gives Wild, only elite weight gives Elite, and in act 2 with both weights 0 only Mimic is
    /// left.
    /// </summary>
    [Theory]
    // The shape's weights alone in act 1, which has no mimics; only the mimic weight once both are 0.
    [InlineData(1, 1, 0, NodeKind.Wild)]
    [InlineData(1, 0, 1, NodeKind.Elite)]
    [InlineData(2, 0, 0, NodeKind.Mimic)]
    public void KindsAreDrawnFromTheFirstEliteFloor(int act, int wild, int elite, NodeKind drawn)
    {
        // Elites may start on floor 1 here, yet the opening floor stays wild.
        foreach (var first in new[] { 1, 4 })
        {
            // The first elite floor is tried at 1 and at 4; at 1 the opening floor still stays
            // wild, at 4 floors 1 to 3 stay wild.
            var shape = new MapShape([1, 2, 3, 4, 3, 2], first, wild, elite);
            var map = MapGenerator.Generate(act, shape, new DeterministicRandom(8));
            Assert.All(map.Nodes.SkipLast(1), n =>
                Assert.Equal(n.Floor == 1 || n.Floor < first ? NodeKind.Wild : drawn, n.Kind));
        }
    }

    [Fact]
    public void SameSeedSameMap()
    {
        // Prints every node's id, floor, lane, kind and links so two maps compare as strings.
        static string Print(RunMap map) => string.Join(";", map.Nodes.Select(n => $"{n.Id}/{n.Floor}/{n.Lane}/{n.Kind}>{string.Join(",", n.Next)}"));
        var random = new RunRandom(42);
        var first = Print(MapGenerator.Generate(4, MapShape.Standard, random.Map(4)));
        // Lasting draws in between change nothing: the map is keyed by the seed and the act alone.
        random.Events.NextInt(10);
        random.NextBattleSeed();
        Assert.Equal(first, Print(MapGenerator.Generate(4, MapShape.Standard, random.Map(4))));
        // A fresh RunRandom with the same seed must give the same map too.
        Assert.Equal(first, Print(MapGenerator.Generate(4, MapShape.Standard, new RunRandom(42).Map(4))));
    }

    /// <summary>
    /// The shape with widths 1 and 3 and first elite floor 2 is expected to be rejected with
    /// ArgumentException.
    /// </summary>
    [Fact]
    public void ShapeBreakingItsRulesIsRefused() =>
        Assert.Throws<ArgumentException>(() => MapGenerator.Generate(1, new([1, 3], 2, 1, 1), new DeterministicRandom(1)));

    // -- Encounter generator ---------------------------------------------

    private static readonly SpeciesCatalog Catalog = GameData.Catalog;
    private static readonly RunCatalog Shipped = GameData.Run;
    /// <summary>
    /// One generator over the shipped catalog, run catalog and squads with the standard progression
    /// is shared by every encounter test.
    /// </summary>
    private static readonly EncounterGenerator Generator = new(Catalog, Shipped, Progression.Standard, GameData.Squads);

    /// <summary>
    /// Wraps Generate with a DeterministicRandom from the seed and the map act from
    /// RunRules.MapAct, so each test varies only kind, depth, act, opening, herd, damage and the
    /// mythical chance.
    /// </summary>
    private static Encounter Roll(NodeKind kind, int depth, int act, ulong seed, Opening? opening = null, bool herd = false,
        DamageCounter? damage = null, int mythicalPercent = 0) =>
        Generator.Generate(kind, depth, act, new DeterministicRandom(seed), mythicalPercent, opening, null, null, 0,
            RunRules.MapAct(act), herd, damage, false);

    [Fact]
    public void OpeningFightIsOneTierOneUnit()
    {
        // The opening fight, at depth 0 in act 1 with the first starter, must field one unit drawn
        // from the first shop tier.
        var opening = Roll(NodeKind.Wild, 0, 1, 3, new Opening(Shipped.Starters[0], true));
        var unit = Assert.Single(opening.Units);
        Assert.Contains(unit.SpeciesId, Shipped.ShopByTier[0]);
        Assert.Equal(1, opening.Level);
        Assert.Empty(opening.Themes);
        Assert.InRange(unit.Row, 4, 7);
    }

    /// <summary>
    /// Covers wild, elite and boss nodes in early and late acts, including act 12, where the boss
    /// squad is checked to be all tier 7.
    /// </summary>
    [Theory]
    [InlineData(NodeKind.Wild, 30, 5, 2UL)]
    [InlineData(NodeKind.Elite, 4, 1, 3UL)]
    [InlineData(NodeKind.Elite, 12, 2, 4UL)]
    [InlineData(NodeKind.Boss, 6, 1, 5UL)]
    [InlineData(NodeKind.Boss, 40, 12, 6UL)]
    public void EnemiesKeepTheirOrderFromRollToBattle(NodeKind kind, int depth, int act, ulong seed)
    {
        // The run asks for mythical bosses from act 10.
        int mythical = act >= 10 ? 100 : 0;
        // LevelBonus is set before Build and Grown so both are checked with the same late-act
        // bonus.
        var encounter = Roll(kind, depth, act, seed, mythicalPercent: mythical) with { LevelBonus = RunRules.LateActLevels(act) };
        var units = encounter.Units;
        var built = Generator.Build(encounter, act, MatchFactors.Identity);
        var grown = Generator.Grown(encounter, act, null);

        Assert.Equal(RunRules.EnemyLevel(kind, depth, Progression.Standard), encounter.Level);
        Assert.InRange(units.Count, 1, PartyLimits.Standard.BoardCapacity);
        // No two units share a square.
        Assert.Equal(units.Count, units.Select(u => (u.Column, u.Row)).Distinct().Count());
        Assert.All(units, u => Assert.InRange(u.Row, 4, 7));
        // Build and growth follow the units one for one, fielded at the shown level.
        Assert.Equal(units.Select(u => (Catalog.ById(u.SpeciesId).SimId, u.Column, u.Row, encounter.ShownLevel)),
            built.Select(p => (p.Spec.SpeciesId, p.Column, p.Row, p.Spec.Level)));
        // Grown must give null for species 132 and the unit's sim id for every other unit, in unit
        // order.
        Assert.Equal(units.Select(u => u.SpeciesId == 132 ? null : Catalog.ById(u.SpeciesId).SimId), grown.Select(g => g?.SpeciesId));
        // Rolling again with the same arguments must give equal units, so the roll is
        // deterministic.
        Assert.Equal(Roll(kind, depth, act, seed, mythicalPercent: mythical).Units, units);

        if (kind == NodeKind.Boss)
        {
            // A boss leads at Big; from act 10 it can be a legendary set of the Mythical tier.
            Assert.Equal(GiantSize.Big, units[0].Giant);
            // The Big leader's max HP must exceed a plain spec of its species at the same level
            // with no moves.
            Assert.True(built[0].Spec.Stats.MaxHp > Catalog.ToUnitSpec(Catalog.ById(units[0].SpeciesId), encounter.ShownLevel, MoveSet.None).Stats.MaxHp);
            // From act 10 every boss unit is tier 7; before act 10 at least one unit is not.
            Assert.Equal(act >= 10, units.All(u => Shipped.Tiers[u.SpeciesId] == 7));
        }
        // Elites from act 2 come from the Dojo squad; in act 1 they carry no squad name.
        if (kind == NodeKind.Elite)
            Assert.Equal(act >= 2 ? "Dojo" : null, encounter.SquadName);
    }

    [Fact]
    public void HerdsAndHuntersShapeTheSquad()
    {
        var hunted = Shipped.Starters[0];
        // A herd in act 21 at depth 150 with the first starter as the hunted species and a damage
        // count of 2.
        var herd = Roll(NodeKind.Wild, 150, 21, 9, herd: true, damage: new DamageCounter(hunted, 2));
        Assert.True(herd.Herd);
        Assert.True(herd.Units.Count >= 3);
        Assert.Single(herd.Units.Select(u => u.SpeciesId).Distinct());
        Assert.Equal(hunted, herd.Hunted);
        var built = Generator.Build(herd, 21, null);
        // Only the first two built units hunt the starter's sim id, matching the count of 2; the
        // rest hunt nothing.
        Assert.Equal(herd.Units.Select((_, i) => i < 2 ? Catalog.ById(hunted).SimId : null), built.Select(p => p.Spec.Hunts));
    }

    [Fact]
    public void LuredNodeLeadsWithAMythical()
    {
        // Lured adds one tier-7 unit in front of the wild squad, so the count is the usual enemy
        // count plus one.
        var lured = Generator.Lured(NodeKind.Wild, 12, 2, new DeterministicRandom(4), 2, strongWild: true);
        Assert.True(lured.Units[0].Lured);
        Assert.Equal(7, Shipped.Tiers[lured.Units[0].SpeciesId]);
        Assert.All(lured.Units.Skip(1), u => Assert.False(u.Lured));
        Assert.Equal(RunRules.EnemyCount(NodeKind.Wild, 12) + 1, lured.Units.Count);
    }

    [Fact]
    public void MimicMirrorsTheRecordedFormation()
    {
        var moves = new MoveSet(null, "bug_bite", "string_shot");
        var stats = new UnitStats(123, 45, 40, 30, 30, 100, 25, 30, 20, 1);
        var formation = new[]
        {
            new MimicUnit(10, 7, moves, [2, 0], stats, GiantSize.None, false, 3, 3),
            new MimicUnit(10, 5, moves, [0, 0], stats with { MaxHp = 99 }, GiantSize.Big, true, 1, 0),
        };
        var built = Generator.BuildMimic(formation);
        // Column, max HP and level are kept, and rows are flipped onto the enemy side as 7 minus
        // the recorded row: 3 becomes 4 and 0 becomes 7.
        Assert.Equal([(3, 4, 123, 7), (1, 7, 99, 5)], built.Select(p => (p.Column, p.Row, p.Spec.Stats.MaxHp, p.Spec.Level)));
        // The packed cut goes back on the first filled slot's move.
        Assert.Equal(2, Assert.IsType<CastCutMove>(built[0].Spec.Moves![0]).Cut);
        // Only one move takes the cut; the next stays plain.
        Assert.IsNotType<CastCutMove>(built[0].Spec.Moves![1]);
    }
}
