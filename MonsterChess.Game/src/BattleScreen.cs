using Godot;
using MonsterChess.Playback;
using MonsterChess.Sim;
using MonsterChess.Sim.Units;

namespace MonsterChess.Game;

/// <summary>
/// A battle played back: each frame it samples the playback at the sim's clock, gives every unit's frame to its
/// <see cref="UnitView"/> (made on the unit's first appearance) and redraws the dust of the <see cref="KickLayer"/>
/// beneath them. Board points map to pixels in its own space.
/// </summary>
public partial class BattleScreen : Node2D
{
    private readonly BattlePlayback playback;
    private readonly KickLayer kicks = new() { Name = "Kicks" };
    private readonly Dictionary<int, UnitView> views = new();
    private double tick;

    public BattleScreen(GameContent content, int act, BattlePlayback playback)
    {
        Content = content;
        Act = act;
        this.playback = playback;
        // First child, at the origin: the dust lies under the units and shares this node's space.
        AddChild(kicks);
    }

    public GameContent Content { get; }

    public int Act { get; }

    /// <summary>The frame being shown; null before the first frame.</summary>
    public PlaybackFrame? Frame { get; private set; }

    /// <summary>The playback has run to its end.</summary>
    public bool Finished { get; private set; }

    /// <summary>A board point's pixel position in this node's space.</summary>
    public Vector2 ToScreen(BoardPoint p) =>
        ArenaLayout.Origin + new Vector2((float)p.X, (float)p.Y) * (ArenaLayout.HexPx * ArenaLayout.ViewScale);

    public override void _Process(double delta)
    {
        tick += delta * SimConstants.TicksPerSecond;
        Frame = playback.Sample(tick);
        foreach (var unit in Frame.Units) ViewFor(unit).Apply(unit, this);
        kicks.QueueRedraw();
        Finished = tick >= playback.EndTick;
    }

    private UnitView ViewFor(UnitFrame unit)
    {
        if (views.TryGetValue(unit.Id, out var view)) return view;
        view = new UnitView { Name = $"Unit{unit.Id}" };
        view.AddChild(new MonsterVisual { Name = "Visual" });
        AddChild(view);
        view.Configure(Content.SpeciesBySimId[unit.SpeciesId], unit.Team == Team.A ? Facing.Right : Facing.Left, unit.Id);
        views[unit.Id] = view;
        return view;
    }
}
