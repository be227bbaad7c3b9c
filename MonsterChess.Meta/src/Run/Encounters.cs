using MonsterChess.Content;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

/// <summary>One enemy's slot in an encounter squad: the species, the battle position, an optional giant size, an optional
/// fixed move set, and a few flags marking how the enemy behaves or what it rolled.</summary>
public sealed record EncounterUnit(int SpeciesId, int Column, int Row, GiantSize Giant = GiantSize.None,
    MoveSet? Moves = null, bool Hunts = false, bool Lured = false,
    bool Shiny = false, bool HighEnergy = false, bool DoubleArea = false);

/// <summary>One battle the player faces along a run, with the monsters it sends and the level it fights at.</summary>
public sealed record Encounter(
    NodeKind Kind,
    int Depth,
    int Level,
    IReadOnlyList<ElementType> Themes,
    IReadOnlyList<EncounterUnit> Units)
{
    /// <summary>The species of the hunted target on a hunt node, else null.</summary>
    public int? Hunted { get; init; }
    /// <summary>A herd node: the enemies are fought together as one wild battle.</summary>
    public bool Herd { get; init; }
    /// <summary>A strong squad.</summary>
    public bool Strong { get; init; }
    /// <summary>The run sheet's name for the encounter.</summary>
    public string? SquadName { get; init; }
    /// <summary>How many levels above the run's level this encounter fights at.</summary>
    public int LevelBonus { get; init; }

    /// <summary>The level this encounter is fought at - the run's level plus the bonus.</summary>
    public int ShownLevel => Level + LevelBonus;

    /// <summary>True when this is a single-monster boss fight.</summary>
    public bool SoloBoss => Kind == NodeKind.Boss && Units.Count == 1;
}
