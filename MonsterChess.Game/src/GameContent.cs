using MonsterChess.Content;

namespace MonsterChess.Game;

/// <summary>
/// The content the screens read: species and spells, TMs by id, and the amulets; and what a run is built from
/// besides them: the run's catalog, the events and the elite squads.
/// </summary>
public sealed class GameContent
{
    public GameContent(SpeciesCatalog catalog, IReadOnlyDictionary<string, TmSpec> tms, IReadOnlyList<AmuletSpec> amulets,
        RunCatalog run, IReadOnlyList<EventSpec> events, IReadOnlyList<EliteSquad> squads)
    {
        Catalog = catalog;
        Tms = tms;
        Amulets = amulets;
        Run = run;
        Events = events;
        Squads = squads;
        SpeciesBySimId = catalog.All.ToDictionary(s => s.SimId);
    }

    /// <summary>The game's shipped content.</summary>
    public static GameContent Build() => new(GameData.Catalog, MonsterChess.Content.Tms.Library, GameData.Amulets,
        GameData.Run, GameData.Events, GameData.Squads);

    public SpeciesCatalog Catalog { get; }

    public IReadOnlyDictionary<string, TmSpec> Tms { get; }

    public IReadOnlyList<AmuletSpec> Amulets { get; }

    /// <summary>The run's starters, tiers, pool and shop.</summary>
    public RunCatalog Run { get; }

    public IReadOnlyList<EventSpec> Events { get; }

    /// <summary>The squads elite nodes may send.</summary>
    public IReadOnlyList<EliteSquad> Squads { get; }

    /// <summary>The catalog's species by the sim id a battle frame names them with.</summary>
    public IReadOnlyDictionary<string, Species> SpeciesBySimId { get; }

    /// <summary>The amulet with this id.</summary>
    public AmuletSpec Amulet(string id) => Amulets.First(a => a.Id == id);
}
