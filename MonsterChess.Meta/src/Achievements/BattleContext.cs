using MonsterChess.Content;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Achievements;

/// <summary>What an event needs to know about the battle it belongs to, captured before the fight: the
/// node's identity and its roster, which the run state stops carrying once the node clears.</summary>
/// <remarks>One constructor serves the recorder and the tests both — <see cref="Before"/> is the only
/// shortcut, so the profile's percentage predicates are tested with no save file to build them from.</remarks>
public sealed record BattleContext(
    NodeKind Kind,
    int Act,
    IReadOnlyList<EncounterUnit> Enemies,
    IReadOnlySet<int> Mythicals)
{
    /// <summary>Every field a bare test leaves out has a value that satisfies no predicate.</summary>
    public IReadOnlyList<IReadOnlyList<ElementType>> BoardTypes { get; init; } = [];
    public int BoardShinies { get; init; }

    public Weather Weather { get; init; }
    public TimeOfDay Light { get; init; }

    /// <summary>Main-path nodes cleared so far.</summary>
    public int Depth { get; init; }

    /// <summary>The species a hunt node named, any node.</summary>
    public int? Hunted { get; init; }

    /// <summary>Does the party, this moment, field a mythical monster? The <c>rebalance-start</c> contract's
    /// "caught without carrying a mythical in" reads this before the catch.</summary>
    public bool PartyHasMythical { get; init; }

    /// <summary>The species of a simulator id, or <c>null</c> for one the catalog doesn't name.</summary>
    public Func<string, int?> SpeciesOf { get; init; } = _ => null;

    /// <summary>
    /// Mythicals are the catalog species whose tier is 7. With no encounter the roster is empty
    /// rather than null.
    /// </summary>
    public static BattleContext Before(RoguelikeRun run, RunCatalog catalog) => new(
        run.CurrentNode.Kind,
        run.Act,
        run.Encounter?.Units ?? Array.Empty<EncounterUnit>(),
        catalog.Tiers.Where(t => t.Value == 7).Select(t => t.Key).ToHashSet())
    {
        BoardTypes = run.Party.Board.Values.Select(id => Types(run.Party.Catalog.ById(run.Party.Find(id).SpeciesId))).ToArray(),
        BoardShinies = run.Party.Board.Values.Count(id => run.Party.Find(id).Shiny),
        Weather = run.Weather,
        Light = run.Light,
        Depth = run.Depth,
        Hunted = run.Encounter?.Hunted,
        // The whole party counts, box included.
        PartyHasMythical = run.Party.Monsters.Any(m =>
            catalog.Tiers.GetValueOrDefault(m.SpeciesId) == 7),
        SpeciesOf = simId => SpeciesBySimId(run.Party.Catalog, simId),
    };

    /// <summary>The species an enemy of a simulator id is — <c>null</c> for one nothing in the game names,
    /// which is no match rather than an exception mid-settlement.</summary>
    public static int? SpeciesBySimId(SpeciesCatalog catalog, string simId)
    {
        // An id the catalog doesn't know makes BySimId throw. Only that exception becomes null;
        // any other one still propagates.
        try
        {
            return catalog.BySimId(simId).Id;
        }
        catch (KeyNotFoundException)
        {
            return null;
        }
    }

    /// <summary>
    /// Type1 always comes first, and Type2 follows only when it has a value.
    /// </summary>
    public static IReadOnlyList<ElementType> Types(Species species)
        => species.Type2 is { } second ? [species.Type1, second] : [species.Type1];
}

/// <summary>What an event needs of the run after the battle — read once, before the settlement, because
/// the settlement can kick a party down to one survivor or take its gold.</summary>
public sealed record AfterBattle(int WinStreak, int Gold, int BestLevel)
{
    public int LateWinStreak { get; init; }

    /// <summary>
    /// On an empty party, DefaultIfEmpty gives a best level of 0 where Max would throw.
    /// </summary>
    public static AfterBattle Of(RoguelikeRun run) => new(
        run.WinStreak,
        run.Party.Gold,
        run.Party.Monsters.Select(m => m.Level).DefaultIfEmpty(0).Max())
    {
        LateWinStreak = run.LateWinStreak,
    };
}
