/*
 * Defines the game's species and spell data as plain arrays and dictionaries and wraps them in two
 * catalogs. SpeciesCatalog gets the spells, the species with their evolution steps, the level-up
 * learnsets and the TM move lists. RunCatalog groups the same dex ids into shop bands and cost
 * tiers. Static fields initialise top to bottom, so each species is declared after the one it
 * evolves into, letting Step read its target's base total. Catalog is declared after every table
 * it takes. Learnsets, TmMoves, the tier tables and the Tms class all key on the dex number given
 * first to each species, or on spell ids.
 */
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using static MonsterChess.Sim.Types.ElementType;
using static MonsterChess.Sim.Types.MoveCategory;

namespace MonsterChess.Content;

/// <summary>
/// The game's data as plain tables: the species and spells (<see cref="Catalog"/>), the run's species
/// (<see cref="Run"/>), and, with <see cref="Tms"/>, the amulets, visitors, loadouts, achievements,
/// upgrades and elite squads.
/// </summary>
public static partial class GameData
{
    /// <summary>
    /// Each spell gives its id, display name, element, damage category and a number before its
    /// optional settings. The ids are the keys that Learnsets, TmMoves and the Tms table quote, so
    /// a renamed spell must be renamed in each of them.
    /// </summary>
    private static readonly SpellSpec[] Spells =
    [
        new("transform", "Transform", Normal, Status, 1) { Area = SpellArea.Self },
        new("tackle", "Tackle", Normal, Physical, 1) { Power = 40, Range = 1, CastCutSixths = 1 },
        new("bug_bite", "Bug Bite", Bug, Physical, 1) { Power = 40, Range = 1 },
        new("karate_chop", "Karate Chop", Fighting, Physical, 1) { Power = 45, Range = 1 },
        new("water_gun", "Water Gun", Water, Special, 1) { Power = 40, Projectile = true },
        new("confusion", "Confusion", Psychic, Special, 1) { Power = 50, Status = StatusCondition.Confusion, StatusChance = 20 },
        new("gust", "Gust", Flying, Special, 1) { Power = 40, Area = SpellArea.TargetAndAdjacent },
        new("string_shot", "String Shot", Bug, Status, 1)
            { Area = SpellArea.AllEnemies, Debuff = BuffStat.AttackSpeed, DebuffPercent = 30, DebuffTicks = 150 },
        new("body_slam", "Body Slam", Normal, Physical, 8)
            { Power = 85, Range = 1, Status = StatusCondition.Paralysis, StatusChance = 30, RestBars = 1 },
        new("double_kick", "Double Kick", Fighting, Physical, 8) { Power = 30, Range = 1, Hits = 2 },
        new("sand_attack", "Sand Attack", Ground, Status, 8) { BlindChance = 50 },
        new("swords_dance", "Swords Dance", Normal, Status, 8) { Area = SpellArea.Self, Buff = BuffStat.Attack, BuffPercent = 50 },
        new("protect", "Protect", Normal, Status, 8) { Area = SpellArea.Self, ImmuneTicks = 45, RestBars = 2 },
        new("leech_life", "Leech Life", Bug, Physical, 8) { Power = 20, DotPower = 15, DotPulses = 4, DrainPercent = 50 },
        new("aromatherapy", "Aromatherapy", Grass, Status, 16) { Area = SpellArea.Allies, Cleanses = true },
        new("thunderbolt", "Thunderbolt", Electric, Special, 16) { Power = 90, Status = StatusCondition.Paralysis, StatusChance = 20 },
        new("energy_ball", "Energy Ball", Grass, Special, 16) { Power = 90 },
        new("ice_beam", "Ice Beam", Ice, Special, 16) { Power = 90, NeedsLine = true, StunTicks = 20 },
        new("charge", "Charge", Electric, Status, 16) { Area = SpellArea.Self, EmpowerPercent = 50, EmpowerType = Electric },
        new("light_screen", "Light Screen", Psychic, Status, 16) { Area = SpellArea.Allies, ShieldPoints = 40 },
        new("fire_blast", "Fire Blast", Fire, Special, 24)
            { Power = 110, ChargeTicks = 24, Status = StatusCondition.Burn, StatusChance = 30, RestBars = 2 },
        new("recover", "Recover", Normal, Status, 24) { Area = SpellArea.Self, HealPercent = 40, RestBars = 2 },
    ];

    // Base stats: HP, Attack, Defense, Sp. Atk, Sp. Def, Speed. Finals are written before the species
    // evolving into them, so each step takes the cost band of its target.
    private static readonly Species Butterfree = new(12, "butterfree", "Butterfree", Bug, Flying, 2, Archetype.Attacking, 60, 40, 50, 90, 80, 70);
    /// <summary>
    /// Declared after Butterfree so that Step gets a built species. Declared before it, the
    /// Butterfree field would still be null here, and Step would throw reading its BaseTotal while
    /// the class initialises.
    /// </summary>
    private static readonly Species Metapod = new(11, "metapod", "Metapod", Bug, null, 1, Archetype.Defending, 50, 20, 60, 20, 30, 30)
        { Evolutions = [Step(Butterfree, Bug, Flying)] };
    /// <summary>
    /// Likewise declared after Metapod. Caterpie's step is priced by Metapod's own stats, which sum
    /// to 210, not by Butterfree's 390, so the two steps of the line can fall in different bands.
    /// </summary>
    private static readonly Species Caterpie = new(10, "caterpie", "Caterpie", Bug, null, 0, Archetype.Defending, 40, 30, 30, 20, 20, 40)
        { Evolutions = [Step(Metapod, Bug)] };

    /// <summary>
    /// Vaporeon, Jolteon and Flareon each sum to 500 in base stats. All three Eevee steps therefore
    /// land in the same cost band and differ only in the stone type.
    /// </summary>
    private static readonly Species Vaporeon = new(134, "vaporeon", "Vaporeon", Water, null, 1, Archetype.Attacking, 120, 60, 60, 110, 90, 60);
    private static readonly Species Jolteon = new(135, "jolteon", "Jolteon", Electric, null, 1, Archetype.Attacking, 60, 60, 60, 110, 90, 120);
    private static readonly Species Flareon = new(136, "flareon", "Flareon", Fire, null, 1, Archetype.Attacking, 60, 130, 60, 90, 100, 60);
    // The stone picks the branch.
    private static readonly Species Eevee = new(133, "eevee", "Eevee", Normal, null, 0, Archetype.Defending, 55, 55, 50, 45, 60, 55)
        { Evolutions = [Step(Vaporeon, Water), Step(Jolteon, Electric), Step(Flareon, Fire)] };

    /// <summary>
    /// Hitmonlee, Hitmontop and Hitmonchan each sum to 460. Tyrogue's three steps cost the same,
    /// and only the Row set on each step tells them apart.
    /// </summary>
    private static readonly Species Hitmonlee = new(106, "hitmonlee", "Hitmonlee", Fighting, null, 1, Archetype.Defending, 50, 120, 50, 40, 110, 90);
    private static readonly Species Hitmontop = new(237, "hitmontop", "Hitmontop", Fighting, null, 1, Archetype.Defending, 50, 90, 100, 40, 110, 70);
    private static readonly Species Hitmonchan = new(107, "hitmonchan", "Hitmonchan", Fighting, null, 1, Archetype.Defending, 50, 110, 80, 40, 110, 70);
    // The row picks the branch.
    private static readonly Species Tyrogue = new(236, "tyrogue", "Tyrogue", Fighting, null, 0, Archetype.Defending, 40, 40, 40, 30, 40, 40)
    {
        Evolutions =
        [
            Step(Hitmonlee, Fighting) with { Row = EvolutionRow.Back },
            Step(Hitmontop, Fighting) with { Row = EvolutionRow.Middle },
            Step(Hitmonchan, Fighting) with { Row = EvolutionRow.Front },
        ],
    };

    /// <summary>
    /// The one species list handed to SpeciesCatalog and the source of Run's Pool, in this order. A
    /// species missing here is missing from both, even if another species' step names its id. The
    /// last eight entries are built inline because nothing evolves into them.
    /// </summary>
    private static readonly Species[] AllSpecies =
    [
        Caterpie, Metapod, Butterfree,
        Eevee, Vaporeon, Jolteon, Flareon,
        Tyrogue, Hitmonlee, Hitmontop, Hitmonchan,
        new(132, "ditto", "Ditto", Normal, null, 0, Archetype.Defending, 50, 50, 50, 50, 50, 50),
        new(131, "lapras", "Lapras", Water, Ice, 0, Archetype.Attacking, 130, 80, 80, 90, 90, 60),
        new(143, "snorlax", "Snorlax", Normal, null, 0, Archetype.Attacking, 160, 110, 60, 60, 110, 30),
        new(144, "articuno", "Articuno", Ice, Flying, 0, Archetype.Attacking, 90, 80, 100, 100, 120, 80),
        new(145, "zapdos", "Zapdos", Electric, Flying, 0, Archetype.Attacking, 90, 90, 80, 120, 90, 100),
        new(146, "moltres", "Moltres", Fire, Flying, 0, Archetype.Attacking, 90, 100, 90, 120, 80, 90),
        new(150, "mewtwo", "Mewtwo", Psychic, null, 0, Archetype.Attacking, 110, 110, 90, 150, 90, 130),
        new(151, "mew", "Mew", Psychic, null, 0, Archetype.Support, 100, 100, 100, 100, 100, 100),
    ];

    /// <summary>Each species' moves by level, lowest first; the first is its starter move, which an
    /// evolved form keeps from its line.</summary>
    private static readonly Dictionary<int, IReadOnlyList<string>> Learnsets = new()
    {
        [10] = ["bug_bite", "string_shot"],
        [11] = ["bug_bite", "string_shot", "protect"],
        [12] = ["bug_bite", "gust", "string_shot", "leech_life", "aromatherapy"],
        [133] = ["tackle", "sand_attack", "swords_dance"],
        [134] = ["tackle", "water_gun", "sand_attack", "ice_beam"],
        [135] = ["tackle", "sand_attack", "charge", "thunderbolt"],
        [136] = ["tackle", "sand_attack", "swords_dance", "fire_blast"],
        [236] = ["karate_chop", "protect"],
        [106] = ["karate_chop", "double_kick", "swords_dance"],
        [237] = ["karate_chop", "protect", "sand_attack"],
        [107] = ["karate_chop", "body_slam", "swords_dance"],
        [132] = ["transform"],
        [131] = ["water_gun", "confusion", "body_slam", "ice_beam"],
        [143] = ["tackle", "body_slam", "recover"],
        [144] = ["gust", "ice_beam", "light_screen"],
        [145] = ["gust", "charge", "thunderbolt"],
        [146] = ["gust", "fire_blast"],
        [150] = ["confusion", "light_screen", "recover"],
        [151] = ["confusion", "aromatherapy", "recover"],
    };

    /// <summary>The TM moves each species takes; Caterpie, Metapod and Ditto take none.</summary>
    private static readonly Dictionary<int, IReadOnlyList<string>> TmMoves = new()
    {
        [12] = ["energy_ball"],
        [133] = ["body_slam"],
        [134] = ["body_slam", "ice_beam"],
        [135] = ["body_slam", "thunderbolt"],
        [136] = ["body_slam"],
        [236] = ["body_slam"],
        [106] = ["body_slam"],
        [237] = ["body_slam"],
        [107] = ["body_slam"],
        [131] = ["body_slam", "ice_beam", "thunderbolt"],
        [143] = ["body_slam", "ice_beam", "thunderbolt"],
        [144] = ["ice_beam"],
        [145] = ["thunderbolt"],
        [146] = ["energy_ball"],
        [150] = ["ice_beam", "thunderbolt", "energy_ball"],
        [151] = ["body_slam", "ice_beam", "thunderbolt", "energy_ball"],
    };

    /// <summary>Every species and spell.</summary>
    public static SpeciesCatalog Catalog { get; } = new(AllSpecies, Spells, Learnsets, TmMoves);

    /// <summary>The run's species: Caterpie starts; bands 1–5 hold the lines by strength, band 6 is empty
    /// and band 7 holds the Mythicals.</summary>
    public static RunCatalog Run { get; } = new(
        Starters: [10],
        Pool: AllSpecies.Select(s => s.Id).ToArray(),
        ShopByTier: [[10], [133], [236], [132], [131, 143], [], [144, 145, 146, 150, 151]],
        Tiers: new Dictionary<int, int>
        {
            [10] = 1, [11] = 1, [12] = 1,
            [133] = 2, [134] = 2, [135] = 2, [136] = 2,
            [236] = 3, [106] = 3, [237] = 3, [107] = 3,
            [132] = 4,
            [131] = 5, [143] = 5,
            [144] = 7, [145] = 7, [146] = 7, [150] = 7, [151] = 7,
        });

    /// <summary>The step into <paramref name="target"/>, at the level and stone count of its cost band.</summary>
    private static EvolutionStep Step(Species target, params ElementType[] stones)
    {
        // Searches CostBands in its stored order. Last takes the final band whose Total is at or
        // below the target's base total. For example, with bands at 0, 300 and 450 in that order,
        // a target totalling 390 takes the 300 band. If no band qualifies, Last throws
        // InvalidOperationException during static initialisation.
        var band = EvolutionRules.CostBands.Last(b => b.Total <= target.BaseTotal);
        // The step stores the target's id rather than the species, the band's level and stone
        // count, and the stone types exactly as passed. Butterfree's step passes Bug and Flying,
        // and each Eevee step passes one type.
        return new EvolutionStep(target.Id, band.Level, band.Stones, stones);
    }
}

/// <summary>The TM table.</summary>
public static class Tms
{
    /// <summary>
    /// Each TM takes its spell from GameData.Catalog by spell id, so the first use of Tms builds
    /// GameData, and every id must name a spell in the Spells array. tm04 alone sets a Learner, dex
    /// id 131. Library is keyed on these ids with ToDictionary, so two TMs sharing an id throw when
    /// Tms is first used.
    /// </summary>
    public static IReadOnlyList<TmSpec> Specs { get; } =
    [
        new("tm01", 1, GameData.Catalog.Spells["body_slam"]),
        new("tm02", 2, GameData.Catalog.Spells["energy_ball"]),
        new("tm03", 3, GameData.Catalog.Spells["thunderbolt"]),
        new("tm04", 3, GameData.Catalog.Spells["ice_beam"], Learner: 131),
    ];

    /// <summary>The same TMs by id: the library a run and its party draw and teach from.</summary>
    public static IReadOnlyDictionary<string, TmSpec> Library { get; } = Specs.ToDictionary(tm => tm.Id);
}
