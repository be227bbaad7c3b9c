/*
 * Checks the shipped game data against the rules the rest of the code relies on: a seeded move
 * roll repeats, evolution costs follow the cost bands, and every id that links species, spells,
 * TMs, the run pool, amulets, events, loadouts, upgrades, achievements and squads resolves. Each
 * test reads the static GameData tables through the shared Catalog and only asserts on them. The
 * Outcomes helper flattens event outcomes, including chance branches, so the counting checks also
 * see nested outcomes.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Achievements;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using Xunit;

namespace MonsterChess.Tests.Content;

public class ContentDataTests
{
    private static readonly SpeciesCatalog Catalog = GameData.Catalog;

    [Fact]
    public void JoiningMovesAreTheSameForTheSameSeed()
    {
        var butterfree = Catalog.ById(12);
        // Each roll gets a fresh DeterministicRandom, so the same seed replays the same draw;
        // level 16 caps which learnset moves may be drawn.
        MoveSet Roll(ulong seed) => Catalog.JoiningMoves(butterfree, 16, new DeterministicRandom(seed));

        var moves = Roll(7);

        Assert.Equal(moves, Roll(7));
        Assert.Equal(4, moves.Known.Count());
        // The first slot must hold the starter move, so the random draw only fills the slots after
        // it.
        Assert.Equal(Catalog.StarterMove(butterfree).Id, moves[0]);
        Assert.All(moves.Known, id => Assert.True(Catalog.CanLearn(12, id) && Catalog.Spells[id].LearnLevel <= 16));
        // Other seeds draw other moves: the draw does come from the rng.
        Assert.Contains(Enumerable.Range(0, 20), seed => !Roll((ulong)seed).Equals(moves));
    }

    [Fact]
    public void EvolutionStepsCostTheBandOfTheirTarget()
    {
        var steps = Catalog.All.SelectMany(s => s.Evolutions).ToArray();
        Assert.NotEmpty(steps);
        foreach (var step in steps)
        {
            // The band is the last one in list order whose Total does not exceed the target's
            // BaseTotal, so with ascending bands a target between two totals takes the lower
            // band's level and stone count.
            var band = EvolutionRules.CostBands.Last(b => b.Total <= Catalog.ById(step.TargetId).BaseTotal);
            Assert.Equal((band.Level, band.Stones), (step.RequiresLevel, step.StoneCount));
        }
        // A two-type step pays in both types, the main type taking the odd stone.
        var twoTyped = Catalog.ById(11).Evolutions.Single();
        // Three stones split two to the main type and one to the second; with a single stone only
        // the main type pays, and zero stones give an empty list.
        Assert.Equal([(ElementType.Bug, 2), (ElementType.Flying, 1)], twoTyped.StoneCosts(3));
        Assert.Equal([(ElementType.Bug, 1)], twoTyped.StoneCosts(1));
        Assert.Empty(twoTyped.StoneCosts(0));
    }

    [Fact]
    public void EveryReferencedIdResolves()
    {
        var spells = Catalog.Spells;
        foreach (var species in Catalog.All)
        {
            // BySimId must hand back the very same instance, not an equal copy, so lookups by
            // either key share one species object.
            Assert.Same(species, Catalog.BySimId(species.SimId));
            Assert.All(Catalog.Learnset(species.Id), spell => Assert.Contains(spell.LearnLevel, SpellSpec.LearnLevels));
            Assert.Equal(1, Catalog.StarterMove(species).LearnLevel);
            // Every species needs at least one stone type, from its own typing or from one of its
            // evolution steps.
            Assert.NotEmpty(species.StoneTyping.Concat(species.Evolutions.SelectMany(e => e.StoneTypes)));
            Assert.All(species.Evolutions, step =>
            {
                // An evolution step always goes up exactly one stage.
                Assert.Equal(species.Stage + 1, Catalog.ById(step.TargetId).Stage);
                Assert.All(step.StoneTypes, type => Assert.Contains(type, EvolutionRules.Gen1Types));
            });
        }
        // Every species past stage 0 is some step's target.
        var targets = Catalog.All.SelectMany(s => s.Evolutions).Select(e => e.TargetId).ToHashSet();
        // A stage-0 species may stand alone, but any later stage must be reachable through some
        // step.
        Assert.All(Catalog.All.Where(s => s.Stage > 0), s => Assert.Contains(s.Id, targets));
        // An unknown sim id throws rather than returning null.
        Assert.Throws<KeyNotFoundException>(() => Catalog.BySimId("missingno"));

        // The ids the code names.
        Assert.Equal(["transform"], Catalog.Learnset(132).Select(s => s.Id));
        Assert.Equal("ditto", Catalog.ById(132).SimId);
        Assert.Equal("mewtwo", Catalog.ById(150).SimId);
        Assert.All(new[] { "transform", "water_gun", "thunderbolt", "fire_blast", "energy_ball" }, id => Assert.Contains(id, spells.Keys));
        // Species 236 has three steps, each with a row; Row.Value throws if a step carries none.
        Assert.Equal([EvolutionRow.Back, EvolutionRow.Middle, EvolutionRow.Front],
            new[] { 106, 237, 107 }.Select(id => Catalog.ById(236).Evolutions.Single(e => e.TargetId == id).Row!.Value));

        // The run's species.
        var run = GameData.Run;
        // Each pool id needs a tier and must resolve to itself in the catalog.
        Assert.All(run.Pool, id => Assert.True(run.Tiers.ContainsKey(id) && Catalog.ById(id).Id == id));
        Assert.All(run.Starters.Concat(run.ShopByTier.SelectMany(t => t)), id => Assert.Contains(id, run.Pool));
        Assert.All(new[] { 144, 145, 146, 150, 151 }, id => Assert.Equal(7, run.Tiers[id]));
        // Seven shop lists, as many as the highest tier used above.
        Assert.Equal(7, run.ShopByTier.Count);

        // TMs: every tier 1-3, each teaching a known spell some species takes; a learner is a final form.
        Assert.Equal([1, 2, 3], Tms.Specs.Select(t => t.Tier).Distinct().Order());
        Assert.All(Tms.Specs, tm =>
        {
            Assert.Same(tm, Tms.Library[tm.Id]);
            Assert.Same(spells[tm.Spell.Id], tm.Spell);
            Assert.Contains(Catalog.All, s => Catalog.CanLearnTm(s.Id, tm.Spell.Id));
            // A TM tied to one learner must name a species with no further evolutions.
            if (tm.Learner is { } learner) Assert.Empty(Catalog.ById(learner).Evolutions);
        });

        // Amulets: unique ids, three from act 1, every modifier.
        Assert.Equal(GameData.Amulets.Count, GameData.Amulets.Select(a => a.Id).Distinct().Count());
        Assert.True(GameData.Amulets.Count(a => a.FromAct <= 1) >= 3);
        // Amulets cover seven distinct modifier types, so adding a modifier class changes this
        // count.
        Assert.Equal(7, GameData.Amulets.Select(a => a.Modifier.GetType()).Distinct().Count());

        // Events: unique ids, every way in, recruits of known species, the ids the code names.
        var events = GameData.Events;
        Assert.Equal(events.Count, events.Select(e => e.Id).Distinct().Count());
        // Every EventAccepts value appears at least once; both sides are sorted so list equality
        // holds.
        Assert.Equal(Enum.GetValues<EventAccepts>(), events.Select(e => e.Accepts).Distinct().Order());
        Assert.All(events.Where(e => e.Accepts == EventAccepts.Nothing),
            e => Assert.True(e.IsStray || e.Outcomes is [RecruitOutcome]));
        Assert.All(Outcomes(events).OfType<RecruitOutcome>(), r => Assert.Contains(r.SpeciesId, run.Pool));
        // Thirteen distinct outcome types, counting the chance wrapper itself and the outcomes
        // inside its branches.
        Assert.Equal(13, Outcomes(events).Select(o => o.GetType()).Distinct().Count());
        Assert.All(new[] { "stone_miner", "grinning_gambler", "lost_pokemon" }, id => Assert.Contains(events, e => e.Id == id));

        // Meta-progression: a loadout per item, an upgrade per kind, rewards that exist.
        Assert.Equal(Enum.GetValues<LoadoutItem>(), GameData.Loadouts.Select(l => l.Item).Order());
        Assert.Equal(Enum.GetValues<UpgradeKind>(), GameData.Upgrades.Select(u => u.Kind).Order());
        // At least one price per rank, so every purchasable rank has a price.
        Assert.All(GameData.Upgrades, u => Assert.True(u.Prices.Count >= u.MaxRanks));
        Assert.All(GameData.Achievements, a =>
        {
            Assert.Contains(a.Counter, AchievementCounters.All);
            if (a.RewardLoadout is { } loadout) Assert.Contains(GameData.Loadouts, l => l.Id == loadout);
            if (a.RewardAmulet is { } amulet) Assert.Contains(GameData.Amulets, x => x.Id == amulet);
        });
        Assert.All(GameData.Squads.SelectMany(s => s.Units), u => Assert.Contains(u.SpeciesId, run.Pool));
    }

    /// <summary>
    /// Expands one level of chance branches and keeps the chance outcome first; a chance nested
    /// inside a branch is returned but its own branches are not expanded.
    /// </summary>
    private static IEnumerable<EventOutcome> Outcomes(IEnumerable<EventSpec> events) =>
        events.SelectMany(e => e.Outcomes).SelectMany(o => o is ChanceOutcome c
            ? c.Branches.SelectMany(b => b.Outcomes).Prepend(o)
            : [o]);
}
