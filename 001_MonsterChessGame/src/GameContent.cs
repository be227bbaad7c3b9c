using MonsterChess.Content;

namespace MonsterChess.Game;

/// <summary>The content the screens read: species and spells, TMs by id, and the amulets.</summary>
public sealed class GameContent
{
    public GameContent(SpeciesCatalog catalog, IReadOnlyDictionary<string, TmSpec> tms, IReadOnlyList<AmuletSpec> amulets)
    {
        Catalog = catalog;
        Tms = tms;
        Amulets = amulets;
        SpeciesBySimId = catalog.All.ToDictionary(s => s.SimId);
    }

    /// <summary>The game's shipped content.</summary>
    public static GameContent Build() => new(GameData.Catalog, MonsterChess.Content.Tms.Library, GameData.Amulets);

    public SpeciesCatalog Catalog { get; }

    public IReadOnlyDictionary<string, TmSpec> Tms { get; }

    public IReadOnlyList<AmuletSpec> Amulets { get; }

    /// <summary>The catalog's species by the sim id a battle frame names them with.</summary>
    public IReadOnlyDictionary<string, Species> SpeciesBySimId { get; }

    /// <summary>The amulet with this id.</summary>
    public AmuletSpec Amulet(string id) => Amulets.First(a => a.Id == id);
}
