/*
 * Runs real battles built from the catalog data to check that spells behave as their data says:
 * every listed move gets cast, each kind of effect event appears, Ditto transforms, charged spells
 * fire after their charge, multi-hit spells repeat, blindness makes strikes miss, and areas and
 * projectiles reach the right units. The data battles are simulated once, over four seeds, into a
 * static field that two tests read. For single casts, Invoke builds a fixed five-unit board and
 * calls a SpellBehaviour directly with a seeded SpellContext, collecting the events into a list.
 */
using MonsterChess.Content;
using MonsterChess.Meta;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Content;

public class SpellBehaviourTests
{
    private static readonly SpeciesCatalog Catalog = GameData.Catalog;

    /// <summary>
    /// Every placed unit is level 20 and knows exactly the named moves, at the given column and
    /// row.
    /// </summary>
    private static UnitPlacement Place(int speciesId, int column, int row, params string[] moves) =>
        new(Catalog.ToUnitSpec(Catalog.ById(speciesId), 20, new MoveSet(moves)), column, row);

    // Between them the two teams cast every kind of effect the data has; Ditto copies a foe.
    private static readonly UnitPlacement[] Players =
    [
        Place(151, 3, 3, "light_screen", "recover"), Place(12, 3, 1, "aromatherapy", "leech_life"),
        Place(135, 2, 1, "charge", "thunderbolt"), Place(106, 4, 1, "double_kick", "swords_dance"), Place(132, 1, 0, "transform"),
    ];

    /// <summary>
    /// Foes stand in rows 4 to 7 against players in rows 0 to 3; moving a foe can change which one
    /// Ditto copies, and the transform test pins that to flareon.
    /// </summary>
    private static readonly UnitPlacement[] Foes =
    [
        Place(143, 3, 4, "body_slam", "recover"), Place(131, 3, 6, "water_gun", "ice_beam"),
        Place(136, 2, 6, "fire_blast", "swords_dance"), Place(237, 4, 6, "sand_attack", "protect"), Place(10, 5, 7, "string_shot"),
    ];

    /// <summary>The data battle, resolved for Ditto as a party battle is, over a few seeds.</summary>
    private static readonly BattleResult[] Battles = Enumerable.Range(1, 4).Select(seed => BattleSimulator.Run(
        DittoTransform.Resolve(new BattleSetup(Players, Foes, (ulong)seed), Catalog, [20, 20, 20, 20, 20], 20, null))).ToArray();

    [Fact]
    public void MonstersBuiltFromTheDataCastTheirMovesAndDittoTransforms()
    {
        // Events from all four seeds are pooled, so each effect only has to appear in one battle.
        var events = Battles.SelectMany(b => b.Events).ToArray();
        var casts = events.OfType<SpellCast>().ToArray();
        // The distinct cast ids must equal the distinct listed move ids: every move is cast
        // somewhere and nothing else is, which holds for Ditto because the foe it copies has its
        // moves listed among the foes.
        Assert.Equal(Players.Concat(Foes).SelectMany(p => p.Spec.Moves!).Select(m => m.Id).Distinct().Order(),
            casts.Select(c => c.SpellId).Distinct().Order());
        // A damaging cast hits: the spell's damage lands on the tick of the cast.
        Assert.Contains(casts, c => c.SpellId == "thunderbolt"
            && events.OfType<DamageDealt>().Any(d => d.Tick == c.Tick && d.SourceId == c.CasterId));
        // At least one event of each of these types must turn up across the pooled battles.
        Assert.All(new[]
        {
            typeof(StatusApplied), typeof(UnitStunned), typeof(DotApplied), typeof(UnitBlinded), typeof(UnitHealed),
            typeof(ShieldChanged), typeof(UnitImmune), typeof(StatusCleared), typeof(UnitEmpowered), typeof(SpellTargets),
            typeof(ProjectileStruck), typeof(SpellCharging), typeof(SpellRepeated),
        }, kind => Assert.Contains(events, e => e.GetType() == kind));
        // Both a raising and a lowering buff must occur.
        Assert.Contains(events, e => e is UnitBuffed { TotalPercent: > 0 });
        Assert.Contains(events, e => e is UnitBuffed { TotalPercent: < 0 });

        foreach (var battle in Battles)
        {
            // Ditto (unit 4) becomes the nearest foe, Flareon, and fights with its moves.
            var transformed = Assert.Single(battle.Events.OfType<UnitTransformed>());
            Assert.Equal((4, "flareon"), (transformed.UnitId, transformed.SpeciesId));
            Assert.Contains(battle.Events, e => e is SpellCast { CasterId: 4, SpellId: "fire_blast" or "swords_dance" });
        }
    }

    [Fact]
    public void ChargedSpellsGoOffAfterTheirChargeAndMultiHitSpellsRepeat()
    {
        foreach (var events in Battles.Select(b => b.Events))
        {
            foreach (var charging in events.OfType<SpellCharging>())
            {
                // The charge length reported must equal the spell's ChargeTicks.
                Assert.Equal(Catalog.Spells[charging.SpellId].ChargeTicks, charging.Ticks);
                // A caster that dies before its charge ends is excused; no death counts as
                // int.MaxValue. E.g. charging at tick 10 with 3 ticks expects a cast at tick 13
                // unless the caster died at or before 13.
                var died = events.OfType<UnitDied>().FirstOrDefault(d => d.UnitId == charging.CasterId)?.Tick ?? int.MaxValue;
                if (died > charging.Tick + charging.Ticks)
                    Assert.Contains(new SpellCast(charging.Tick + charging.Ticks, charging.CasterId, charging.SpellId), events);
            }
        }
        var repeats = Battles.SelectMany(b => b.Events.OfType<SpellRepeated>()).ToArray();
        Assert.NotEmpty(repeats);
        // Only double_kick repeats, and each repeat is reported as its second hit.
        Assert.All(repeats, r => Assert.Equal(("double_kick", 2), (r.SpellId, r.Hit)));
    }

    [Fact]
    public void ABlindedCasterMissesItsStrikesButNotItsOwnSideSpells()
    {
        // Three hand-made spells: the foe can only blind, while the player can strike a foe or
        // shield itself.
        var blind = new SpellSpec("blind", "Blind", ElementType.Normal, MoveCategory.Status, 1) { BlindChance = 100, CastCutSixths = 5 };
        var strike = new SpellSpec("strike", "Strike", ElementType.Normal, MoveCategory.Physical, 1) { Power = 40 };
        var guard = new SpellSpec("guard", "Guard", ElementType.Normal, MoveCategory.Status, 1) { Area = SpellArea.Self, ShieldPoints = 30 };
        UnitPlacement With(int speciesId, int row, params SpellSpec[] spells) =>
            new(Catalog.ToUnitSpec(Catalog.ById(speciesId), 20, MoveSet.None) with
                { Moves = spells.Select(s => (IBehaviour)new SpellBehaviour(s)).ToArray() }, 3, row);

        // Two units of species 143 face each other in column 3, rows 3 and 4, on seed 1; unit 0
        // holds strike and guard.
        var events = BattleSimulator.Run(new BattleSetup([With(143, 3, strike, guard)], [With(143, 4, blind)], 1)).Events;

        var missed = events.OfType<SpellMissed>().ToArray();
        Assert.NotEmpty(missed);
        Assert.All(missed, m => Assert.Equal("strike", m.SpellId));
        // A missed strike deals no damage from unit 0 on the tick of the miss.
        Assert.All(missed, m => Assert.DoesNotContain(events, e => e is DamageDealt { SourceId: 0 } && e.Tick == m.Tick));
        // The guard goes up while its caster is blind, and leaves the blindness for the next strike.
        var guardedBlind = events.OfType<SpellCast>().Where(c => c.SpellId == "guard" && events.LastOrDefault(
            e => e.Tick < c.Tick && e is UnitBlinded { UnitId: 0 } or BlindEnded { UnitId: 0 }) is UnitBlinded).ToArray();
        // Some guard casts must fall while unit 0 is blinded, judged by the last blind start or
        // end before the cast.
        Assert.NotEmpty(guardedBlind);
        // Casting guard while blind must not end the blindness on that tick.
        Assert.All(guardedBlind, c => Assert.DoesNotContain(new BlindEnded(c.Tick, 0), events));
    }

    // Caster 0 and ally 1 face the target 2, the foe 3 beside it and the foe 4 far off.
    [Theory]
    [InlineData(SpellArea.Target, new[] { 2 }, false)]
    [InlineData(SpellArea.TargetAndAdjacent, new[] { 2, 3 }, false)]
    [InlineData(SpellArea.AllEnemies, new[] { 2, 3, 4 }, false)]
    [InlineData(SpellArea.Self, new[] { 0 }, false)]
    [InlineData(SpellArea.Allies, new[] { 0, 1 }, true)]
    public void ASpellReachesTheUnitsOfItsArea(SpellArea area, int[] reached, bool support)
    {
        // Own-side spells get a shield and no power, so their reach shows as ShieldChanged; the
        // others get power and show as DamageDealt.
        var ownSide = area is SpellArea.Self or SpellArea.Allies;
        var spell = new SpellSpec("test", "Test", ElementType.Normal, MoveCategory.Physical, 1)
            { Area = area, Power = ownSide ? 0 : 40, ShieldPoints = ownSide ? 30 : 0 };

        var events = Invoke(spell, (context, _) => new SpellBehaviour(spell).Invoke(context));

        // Each damage or shield event is mapped to its unit and sorted, so a unit hit twice or
        // missed breaks the equality with the expected list.
        Assert.Equal(reached, events.Select(e => e switch { DamageDealt d => d.TargetId, ShieldChanged s => s.UnitId, _ => -1 })
            .Where(id => id >= 0).Order());
        // Only the Allies case must emit a SpellTargets naming exactly the reached units.
        Assert.Equal(support, events.OfType<SpellTargets>().Any(t => t.UnitIds.Order().SequenceEqual(reached)));
    }

    [Fact]
    public void AProjectileStrikesTheFoesItsFlightMet()
    {
        var spell = Catalog.Spells["water_gun"];
        // Strike is handed the two foes directly, so unit 4 is hit though it is far off; the list
        // passed in decides who is struck.
        var events = Invoke(spell, (context, units) => new SpellBehaviour(spell).Strike(context, [units[3], units[4]]));

        Assert.Equal([3, 4], events.OfType<DamageDealt>().Select(d => d.TargetId).Order());
    }

    private static List<BattleEvent> Invoke(SpellSpec spell, Action<SpellContext, IReadOnlyList<Unit>> cast)
    {
        // All five units share one level-20 spec of species 143 with no moves, so only position
        // and team differ.
        var spec = Catalog.ToUnitSpec(Catalog.ById(143), 20, MoveSet.None);
        Unit At(int id, Team team, int column, int row) => new(id, team, spec, BoardGeometry.FromOffset(column, row));
        Unit[] units = [At(0, Team.A, 3, 1), At(1, Team.A, 2, 1), At(2, Team.B, 3, 5), At(3, Team.B, 4, 5), At(4, Team.B, 0, 7)];
        var events = new List<BattleEvent>();
        // Unit 0 casts with unit 2 as its target and a seed-1 random; events land in the list
        // returned to the test.
        cast(new SpellContext(units[0], units, 1, events, units[2], new DeterministicRandom(1)), units);
        return events;
    }
}
