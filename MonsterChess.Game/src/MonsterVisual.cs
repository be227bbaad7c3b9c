using Godot;
using MonsterChess.Meta.Run;
using MonsterChess.Playback;
using MonsterChess.Sim.Units;

namespace MonsterChess.Game;

/// <summary>
/// A monster's figure, the "Visual" child of a <see cref="UnitView"/>: its sheet's frame standing on the feet,
/// posed every frame through <see cref="Poses.At"/>, stepping through the walk frames while it walks, turned to its
/// heading, scaled by its Giant size and washed toward a cast's tint. A species without a sheet is drawn as a
/// plain body in its colours.
/// </summary>
public partial class MonsterVisual : Node2D, IUnitVisual
{
    /// <summary>The art box inside a frame when the sheet gives none (a 32-px figure centred in the frame).</summary>
    private static readonly Rect2I DefaultArt = new(8, 8, 32, 32);

    /// <summary>Pixels walked per walk frame.</summary>
    private const float StridePx = 12f;

    private int dexId;
    private Color primary = Colors.White;
    private Color? secondary;
    private Facing facing;
    private BodyStyle style;
    private int seed;
    private UnitMotion motion = UnitMotion.None;
    private StatusCondition status;
    private bool stunned;
    private BoardPoint heading;
    private float walked;
    private Color wash = Colors.White;
    private float washPower;

    /// <summary>How far below the unit's origin (its hex centre) the feet stand: 0.45 board units.</summary>
    public float FeetY => 0.45f * ArenaLayout.HexPx * ArenaLayout.ViewScale;

    /// <summary>How much taller than an ordinary figure a Giant stands.</summary>
    public float ExtraHeight => Art.Size.Y * (ScaleOf(Size) - 1f);

    public GiantSize Size { get; set; } = GiantSize.None;

    public bool Shiny { get; set; }

    /// <summary>The size multiplier of a Giant size.</summary>
    public static float ScaleOf(GiantSize size) => size switch
    {
        GiantSize.Big => 2f,
        GiantSize.Huge => 3f,
        _ => 1f,
    };

    /// <summary>Grows or shrinks the figure to a Giant size.</summary>
    public void Resize(GiantSize size)
    {
        Size = size;
        QueueRedraw();
    }

    private Rect2I Art => SpriteSheets.FacingBounds(dexId, pokemer: false) ?? DefaultArt;

    public void Configure(int dexId, Color primary, Color? secondary, string name, Facing facing, BodyStyle style, int seed)
    {
        this.dexId = dexId;
        this.primary = primary;
        this.secondary = secondary;
        this.facing = facing;
        this.style = style;
        this.seed = seed;
        walked = 0f;
        QueueRedraw();
    }

    public void Moved(Vector2 heading, float distance)
    {
        this.heading = new BoardPoint(heading.X, heading.Y);
        if (heading.X != 0f) facing = heading.X > 0f ? Facing.Right : Facing.Left;
        walked = distance > 0f ? walked + distance : 0f;
    }

    public void Pose(UnitMotion motion, StatusCondition status, bool stunned)
    {
        this.motion = motion;
        this.status = status;
        this.stunned = stunned;
    }

    public void Wash(Color colour, float power)
    {
        wash = colour;
        washPower = power;
    }

    // The pose moves with the art clock, so the figure is drawn anew every frame.
    public override void _Process(double delta) => QueueRedraw();

    public override void _Draw()
    {
        var pose = Poses.At(new MotionInput(motion, style, seed, ArtClock.Seconds, stunned, status, heading));
        var scale = ScaleOf(Size);
        var flip = facing == Facing.Left ? -1f : 1f;
        // The pose's offset is in core-art pixels, which the Giant scale enlarges with the rest of the figure.
        var feet = new Vector2(0f, FeetY) + new Vector2((float)pose.Offset.X, (float)pose.Offset.Y) * scale;
        DrawSetTransformMatrix(new Transform2D((float)pose.Rotation,
            new Vector2(flip * (float)pose.ScaleX, (float)pose.ScaleY) * scale, (float)pose.Skew, feet));
        var tint = Colors.White.Lerp(wash, washPower) with { A = 1f - (float)pose.Dissolve };

        var art = Art;
        if (!SpriteSheets.Has(dexId))
        {
            var centre = new Vector2(0f, -art.Size.Y / 2f);
            DrawCircle(centre, art.Size.X / 2f, primary * tint);
            if (secondary is { } second) DrawCircle(centre, art.Size.X / 4f, second * tint);
            return;
        }
        var frame = SpriteSheets.FrameSize(dexId);
        // Standing still shows walk frame 0; walking steps between frames 0 and 1 every StridePx.
        var column = (int)(walked / StridePx) % 2;
        var source = new Rect2(column * frame, 2 * frame, frame, frame);
        // The art box's bottom centre stands on the feet.
        var corner = -new Vector2(art.Position.X + art.Size.X / 2f, art.End.Y);
        DrawTextureRectRegion(SpriteSheets.For(dexId), new Rect2(corner, new Vector2(frame, frame)), source, tint);
    }
}
