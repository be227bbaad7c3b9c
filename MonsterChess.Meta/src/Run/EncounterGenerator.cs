using MonsterChess.Content;
using MonsterChess.Meta.Achievements;
using MonsterChess.Meta.Boosts;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Run;

/// <summary>
/// Rolls the enemies a node sends and builds them for battle. Enemy i is <c>Encounter.Units[i]</c>,
/// the i-th placement <see cref="Build"/> returns and team B's i-th unit, everywhere.
/// </summary>
/// <remarks>
/// A roll draws only from the rng it is handed, in a fixed order: the kind's own choices (the mythical
/// boss roll and its set, the elite squad, the streak counter's roll), each unit's species in unit
/// order, each drawn unit's cell, then each unit's shiny roll. The run caches a node's roll, so a
/// preview and the travel meet the same fight. An encounter's level leaves out the late-act bonus the
/// run adds; units are fielded at <see cref="Encounter.ShownLevel"/>, in enemy rows 4 (front) to 7.
/// </remarks>
public sealed class EncounterGenerator
{
    /// <summary>Ditto takes its foe's size, so it never grows.</summary>
    internal const int Ditto = 132;

    /// <summary>The sets a mythical boss comes as: the three legendary birds, or Mewtwo and Mew.</summary>
    private static readonly int[][] LegendarySets = [[144, 145, 146], [150, 151]];

    private static int MostUnits => PartyLimits.Standard.BoardCapacity;

    private readonly SpeciesCatalog catalog;
    private readonly RunCatalog run;
    private readonly Progression progression;
    private readonly IReadOnlyList<EliteSquad> squads;

    public EncounterGenerator(SpeciesCatalog catalog, RunCatalog run, Progression progression, IReadOnlyList<EliteSquad>? squads)
    {
        this.catalog = catalog;
        this.run = run;
        this.progression = progression;
        this.squads = squads ?? [];
    }

    /// <summary>
    /// A node's encounter. Opening fights are easy and unthemed. A boss may come as a legendary set,
    /// an elite as an authored squad valid this act; anything else is a squad drawn by the act's tier
    /// weights (one tier up for elites and bosses), leaning to the arena's theme, with the active
    /// counters, a herd or a strong squad as asked. A boss's first unit is Big. Null counters are
    /// inactive.
    /// </summary>
    public Encounter Generate(NodeKind kind, int enemyDepth, int act, DeterministicRandom rng, int mythicalBossChancePercent,
        Opening? opening, StreakCounter? streak, TankCounter? tank, int shinyChance, int mapAct, bool herd,
        DamageCounter? damage, bool strongWild)
    {
        int level = RunRules.EnemyLevel(kind, enemyDepth, progression);
        if (opening is { } open)
            return new Encounter(kind, enemyDepth, level, [], Shine(OpeningUnits(open, kind, enemyDepth, rng), shinyChance, rng));

        IReadOnlyList<ElementType> themes = [];
        string? squadName = null;
        EncounterUnit[] units;
        if (kind == NodeKind.Boss && mythicalBossChancePercent > 0 && rng.Chance(mythicalBossChancePercent)
            && LegendarySet(rng) is { } set)
            units = Place(set.Select(id => OfferBuilder.FieldedForm(catalog, run, id, level, rng)).ToArray(), rng);
        else if (kind == NodeKind.Elite && Squad(act, rng) is { } squad)
        {
            squadName = squad.Name;
            // An authored squad keeps its cells, sizes and moves; its species still field the form
            // their level reaches.
            units = squad.Units.Select(u => u with { SpeciesId = OfferBuilder.FieldedForm(catalog, run, u.SpeciesId, level, rng) }).ToArray();
        }
        else
        {
            themes = RunRules.MapThemes(mapAct);
            var weights = TierWeights(act, stronger: kind != NodeKind.Wild);
            int count = SquadSize(kind, enemyDepth, strongWild);
            // The streak counter rolls once for the squad; the tank counter takes the first units.
            var resisting = streak is { } top && rng.Chance(top.ChancePercent) ? Resisting(top.Top) : null;
            var countering = tank is { } t ? Countering(t.SpeciesId) : null;
            int counters = tank?.Count ?? 0;
            var species = new List<int>();
            if (herd)
                // A herd is one species, at least three of it: what the Rancher needs.
                species.AddRange(Enumerable.Repeat(DrawSpecies(weights, themes, counters > 0 ? countering : resisting, level, rng),
                    Math.Max(3, count)));
            else
                for (var i = 0; i < count; i++)
                    species.Add(DrawSpecies(weights, themes, i < counters ? countering : resisting, level, rng));
            units = Place(species, rng);
        }

        if (kind == NodeKind.Boss && units[0].SpeciesId != Ditto)
            units[0] = units[0] with { Giant = GiantSize.Big };
        int hunters = Math.Min(damage?.Count ?? 0, units.Length);
        for (var i = 0; i < hunters; i++)
            units[i] = units[i] with { Hunts = true };
        return new Encounter(kind, enemyDepth, level, themes, Shine(units, shinyChance, rng))
        {
            Hunted = hunters > 0 ? damage!.SpeciesId : null,
            Herd = herd,
            Strong = strongWild,
            SquadName = squadName,
        };
    }

    /// <summary>
    /// A wild node a lure reached: a Mythical at its head, <c>Lured</c>, with wild escorts filling the
    /// node's count. Without Mythicals in the run it is a plain wild squad.
    /// </summary>
    public Encounter Lured(NodeKind kind, int enemyDepth, int act, DeterministicRandom rng, int mapAct, bool strongWild)
    {
        int level = RunRules.EnemyLevel(kind, enemyDepth, progression);
        var themes = RunRules.MapThemes(mapAct);
        int count = SquadSize(kind, enemyDepth, strongWild);
        var mythicals = Mythicals;
        var species = new List<int>();
        if (mythicals.Count > 0) species.Add(mythicals[rng.NextInt(mythicals.Count)]);
        while (species.Count < count) species.Add(DrawSpecies(TierWeights(act, stronger: false), themes, null, level, rng));
        var units = Place(species, rng);
        if (mythicals.Count > 0) units[0] = units[0] with { Lured = true };
        return new Encounter(kind, enemyDepth, level, themes, units) { Strong = strongWild };
    }

    /// <summary>The encounter's units for battle, in unit order: giant size, a shiny's boost, then the
    /// strength match (null: none), and the hunters aimed at the hunted species.</summary>
    public IReadOnlyList<UnitPlacement> Build(Encounter e, int act, MatchFactors? match) =>
        e.Units.Select(u => new UnitPlacement(Spec(e, u, match), u.Column, u.Row)).ToArray();

    /// <summary>
    /// The mimic's copy of a recorded formation: each unit at its frozen level, moves and stats, its
    /// cast cuts put back on its moves, standing mirrored on the enemy's side.
    /// </summary>
    public IReadOnlyList<UnitPlacement> BuildMimic(IReadOnlyList<MimicUnit> units) => units.Select(u =>
    {
        var spec = catalog.ToUnitSpec(catalog.ById(u.SpeciesId), u.Level, u.Moves);
        // The cuts are packed, one per filled slot in slot order, as the spec's moves are.
        var moves = spec.Moves?.Select((move, i) =>
            i < u.CastCuts.Count && u.CastCuts[i] > 0 ? new CastCutMove(move, u.CastCuts[i]) : move).ToArray();
        return new UnitPlacement(spec with { Stats = u.Stats, Moves = moves }, u.Column, 7 - u.Row);
    }).ToArray();

    /// <summary>What each unit of <see cref="Build"/> grows into: itself at Huge, or null where it can't
    /// grow (already Huge, or a Ditto).</summary>
    public IReadOnlyList<UnitSpec?> Grown(Encounter e, int act, MatchFactors? match) =>
        e.Units.Select(u => u.Giant == GiantSize.Huge || u.SpeciesId == Ditto
            ? null
            : Spec(e, u with { Giant = GiantSize.Huge }, match)).ToArray();

    /// <summary>The coach's extra unit: drawn like a wild one from the coach's own stream, at the
    /// encounter's level, leaning to the arena's theme. Never a Ditto: it joins after the transforms are set.</summary>
    public UnitSpec Reinforcement(Encounter e, int act, DeterministicRandom coach, int mapAct, MatchFactors? match) =>
        Spec(e, new EncounterUnit(DrawSpecies(TierWeights(act, stronger: false), RunRules.MapThemes(mapAct), id => id != Ditto, e.ShownLevel, coach), 0, 0), match);

    /// <summary>How an enemy Ditto's copy is scaled: by the strength match, or not at all.</summary>
    public static Func<UnitStats, UnitStats>? EnemyCopyStats(Encounter e, int act, MatchFactors? m) =>
        m is null ? null : stats => StrengthMatch.Apply(stats, m);

    /// <summary>
    /// A unit's moves: its own when set, else the best four it knows by the encounter's level. No rng,
    /// so a caught monster joins with the very moves it fought with.
    /// </summary>
    public static MoveSet UnitMoves(SpeciesCatalog catalog, Encounter e, EncounterUnit unit) => unit.Moves ??
        new MoveSet(SpeciesCatalog.OrderBest(catalog.ById(unit.SpeciesId),
                catalog.Learnset(unit.SpeciesId).Where(spell => spell.LearnLevel <= e.ShownLevel))
            .Take(4).Select(spell => spell.Id).ToArray());

    private UnitSpec Spec(Encounter e, EncounterUnit u, MatchFactors? match)
    {
        var spec = catalog.ToUnitSpec(catalog.ById(u.SpeciesId), e.ShownLevel, UnitMoves(catalog, e, u));
        var stats = RunRules.GiantStats(spec.Stats, u.Giant);
        if (u.Shiny) stats = RunRules.TierTwoShinyStats(stats, ShinyBoost.EnemyTotalPercent(catalog, run.Tiers, u.SpeciesId));
        if (match is not null) stats = StrengthMatch.Apply(stats, match);
        return spec with { Stats = stats, Hunts = u.Hunts && e.Hunted is { } hunted ? catalog.ById(hunted).SimId : null };
    }

    /// <summary>
    /// The first fight is one first-tier base form, one the starter's type hits hard when the tier
    /// holds one; the other opening fights are the node's count of first-tier base forms.
    /// </summary>
    private EncounterUnit[] OpeningUnits(Opening open, NodeKind kind, int enemyDepth, DeterministicRandom rng)
    {
        var commons = run.ShopByTier[0];
        if (!open.First)
            return Place(Enumerable.Range(0, RunRules.EnemyCount(kind, enemyDepth)).Select(_ => commons[rng.NextInt(commons.Count)]).ToArray(), rng);
        var pool = commons;
        if (open.StarterId is { } starter)
        {
            var weak = TypesOf(starter).SelectMany(type => TypeChart.Attacking(type, TypeChart.SuperEffective)).ToHashSet();
            var prey = commons.Where(id => TypesOf(id).Any(weak.Contains)).ToArray();
            if (prey.Length > 0) pool = prey;
        }
        return Place([pool[rng.NextInt(pool.Count)]], rng);
    }

    /// <summary>A legendary set whose every member the run's Mythical tier holds, or null when none.</summary>
    private int[]? LegendarySet(DeterministicRandom rng)
    {
        var sets = LegendarySets.Where(set => set.All(Mythicals.Contains)).ToArray();
        return sets.Length == 0 ? null : sets[rng.NextInt(sets.Length)];
    }

    /// <summary>An authored squad open to the act, or null when none is.</summary>
    private EliteSquad? Squad(int act, DeterministicRandom rng)
    {
        var open = squads.Where(squad => squad.FromAct <= act).ToArray();
        return open.Length == 0 ? null : open[rng.NextInt(open.Length)];
    }

    /// <summary>The node's count of enemies, one more for a strong squad, never more than a board seats.</summary>
    private static int SquadSize(NodeKind kind, int enemyDepth, bool strongWild) =>
        Math.Min(MostUnits, RunRules.EnemyCount(kind, enemyDepth) + (strongWild ? 1 : 0));

    private IReadOnlyList<int> Mythicals => run.ShopByTier.Count > 6 ? run.ShopByTier[6] : [];

    /// <summary>The act's weights of tiers 1 to 6 (Mythicals are never drawn here); one tier up for the
    /// stronger squads, the top tier keeping its own weight.</summary>
    private static int[] TierWeights(int act, bool stronger)
    {
        var table = RunRules.CaptureTierWeights(act);
        return Enumerable.Range(0, 6)
            .Select(i => stronger ? (i > 0 ? table[i - 1] : 0) + (i == 5 ? table[5] : 0) : table[i]).ToArray();
    }

    /// <summary>
    /// One unit's species: a tier by the weights, then a base species of it, those of the themes
    /// weighing more, walked up to the form its level reaches. <paramref name="only"/> narrows the
    /// species; a narrowing no species passes is dropped.
    /// </summary>
    private int DrawSpecies(IReadOnlyList<int> weights, IReadOnlyList<ElementType> themes, Func<int, bool>? only, int level,
        DeterministicRandom rng)
    {
        var tiers = run.ShopByTier.Take(6).Select(ids => ids.Where(id => only?.Invoke(id) ?? true).ToArray()).ToArray();
        if (only is not null && tiers.All(ids => ids.Length == 0)) return DrawSpecies(weights, themes, null, level, rng);
        var options = tiers[OfferBuilder.DrawTier(weights, tiers.Select(ids => ids.Length).ToArray(), rng)];
        var bias = options.Select(id => TypesOf(id).Any(themes.Contains) ? RunRules.ThemeWeight : 1).ToArray();
        var baseId = options[OfferBuilder.DrawTier(bias, bias.Select(_ => 1).ToArray(), rng)];
        return OfferBuilder.FieldedForm(catalog, run, baseId, level, rng);
    }

    /// <summary>Species with a type the given type's attacks hit weakly or not at all.</summary>
    private Func<int, bool> Resisting(ElementType top)
    {
        var types = TypeChart.Attacking(top, TypeChart.NotVeryEffective).Concat(TypeChart.Attacking(top, TypeChart.Immune)).ToHashSet();
        return id => TypesOf(id).Any(types.Contains);
    }

    /// <summary>Species with a type that hits one of the tank species' types hard.</summary>
    private Func<int, bool> Countering(int tankSpecies)
    {
        var types = TypesOf(tankSpecies).SelectMany(type => TypeChart.Defending(type, TypeChart.SuperEffective)).ToHashSet();
        return id => TypesOf(id).Any(types.Contains);
    }

    private IEnumerable<ElementType> TypesOf(int speciesId) => BattleContext.Types(catalog.ById(speciesId));

    /// <summary>Each species at a free cell of the enemy's side, drawn in unit order: attackers in the
    /// back rows 6-7, the others in the front rows 4-5.</summary>
    private EncounterUnit[] Place(IReadOnlyList<int> species, DeterministicRandom rng)
    {
        var taken = new HashSet<(int Column, int Row)>();
        var units = new EncounterUnit[species.Count];
        for (var i = 0; i < units.Length; i++)
        {
            int front = catalog.ById(species[i]).Archetype == Archetype.Attacking ? 6 : 4;
            var free = Enumerable.Range(front, 2)
                .SelectMany(row => Enumerable.Range(0, BoardGeometry.Columns).Select(column => (Column: column, Row: row)))
                .Where(cell => !taken.Contains(cell)).ToArray();
            var at = free[rng.NextInt(free.Length)];
            taken.Add(at);
            units[i] = new EncounterUnit(species[i], at.Column, at.Row);
        }
        return units;
    }

    /// <summary>Each unit's shiny roll, in permille, in unit order.</summary>
    private static EncounterUnit[] Shine(EncounterUnit[] units, int shinyChance, DeterministicRandom rng)
    {
        for (var i = 0; i < units.Length; i++)
            if (rng.NextInt(1000) < shinyChance) units[i] = units[i] with { Shiny = true };
        return units;
    }
}
