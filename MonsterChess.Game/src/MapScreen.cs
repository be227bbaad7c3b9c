using Godot;
using MonsterChess.Meta.Run;

namespace MonsterChess.Game;

/// <summary>
/// The act's map (MapScreen.gd): a panel on which the floors climb from the first fight at the bottom to the boss
/// at the top, each floor's nodes spread left to right by lane. It shows the trail (<see cref="MapPaths"/>) and,
/// once the party has a monster to lead it, the lead (<see cref="MapLead"/>).
/// </summary>
public partial class MapScreen : Control
{
    /// <summary>Pixels between the centres of neighbouring lanes.</summary>
    private const float LaneGap = 160f;

    private readonly RoguelikeRun run;
    private MapLead? lead;
    private int leadSpecies;

    public MapScreen(RoguelikeRun run)
    {
        this.run = run;
        // Set before the children enter the tree: they fill the screen at their _Ready.
        Size = new Vector2(1280f, 720f);
        AddChild(MapPaths.For(run));
    }

    /// <summary>The map's panel, in the space of the screen's full-rect children.</summary>
    public static Rect2 MapPanel => new(240f, 32f, 800f, 656f);

    /// <summary>
    /// Where a node's icon is centred: its floor's row, counted up from the panel's bottom in equal steps to the
    /// boss's, and its lane, the floor's lanes centred on the panel; on the art grid.
    /// </summary>
    public static Vector2 CentreOf(RunMap map, MapNode node)
    {
        var panel = MapPanel;
        var floorGap = panel.Size.Y / map.BossFloor;
        var lanes = map.NodesOnFloor(node.Floor).Count;
        var x = panel.Position.X + panel.Size.X / 2f + (node.Lane - (lanes - 1) / 2f) * LaneGap;
        var y = panel.End.Y - floorGap * (node.Floor - 0.5f);
        return ArtGrid.Snap(new Vector2(x, y));
    }

    /// <summary>The side of a node's icon: elites larger than wild fights, the boss the largest.</summary>
    public static float IconSize(NodeKind kind) => kind switch
    {
        NodeKind.Elite => 40f,
        NodeKind.Boss => 56f,
        _ => 32f,
    };

    /// <summary>The colour a node's kind is marked in.</summary>
    public static Color Colour(NodeKind kind) => new(kind switch
    {
        NodeKind.Elite => "f08030",
        NodeKind.Boss => "c03028",
        NodeKind.Mimic => "a040a0",
        _ => "78c850",
    });

    // The lead waits for the party's first monster (the starter is chosen with the map already shown), and is made
    // anew when that monster evolves or another takes its place.
    public override void _Process(double delta)
    {
        var species = run.Party.Monsters.Count > 0 ? run.Party.Monsters[0].SpeciesId : 0;
        if (lead is not null && species == leadSpecies) return;
        if (lead is not null) RemoveChild(lead);
        leadSpecies = species;
        if ((lead = MapLead.For(run)) is not null) AddChild(lead);
    }
}
