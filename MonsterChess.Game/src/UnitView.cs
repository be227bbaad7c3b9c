using System;
using System.Linq;
using Godot;
using MonsterChess.Meta.Run;
using MonsterChess.Playback;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using MonsterChess.Content;

namespace MonsterChess.Game;

//Visual-only: follows the latest sim frame, bars drawn above.
public partial class UnitView : Node2D
{
    public bool ShowHealthBar { get; set; } = true;

    // hits leave a damage trail behind the HP fill
    private readonly DamageTrail trail = new();

    //Bar geometry, clear of the bigger sprites
    private const float BarWidth = 56f;
    //the bar sits above the monster's art proper: the figure's rise from its feet plus a clearance gap (grows with Giant scale)
    public const float BarRise = 50f;
    private static readonly float BarHeight = HealthBarArt.Height(HpHeight, EnergyHeight);
    private const float HpHeight = 6, EnergyHeight = 4, IconSize = 14f;
    private static readonly Color MarkColour = UiPalette.GoldLight;
    private static readonly Texture2D AttackIcon = GD.Load<Texture2D>("res://art/ui/icons/attack.png"),
                                       DefenseIcon = GD.Load<Texture2D>("res://art/ui/icons/defense.png");
    //Beyond this a move is a teleport (arena unit swap): snap instead
    private const float MaxStep = 80f;

    private BarValues bar;
    private bool stunned;
    private BuffFlags buffs;
    private StatusCondition status;
    private int blindChance;
    private (int percent, ElementType? type) empower;

    //Configure once; then feed frames. Placement is by
    //screen point; the owner supplies the layout.
    private bool placed;
    private string? configuredSpecies;
    private int configuredSeed;

    //Growth flicker slots: odd slots show the new size, even slots the previous one
    private const int GrowFlickers = 6;
    //the size before this growth began: shown between the flickers
    private GiantSize? cameAs;

    /// <summary>Side of the Giant's art square at scale 1, in pixels.</summary>
    public const float BigPickSize = 128f;

    /// <summary>Is <paramref name="point"/> on the Giant's art (a square scaled with its size, standing on the feet), not merely its footprint?</summary>
    public bool GiantArtHas(Vector2 point)
    {
        if (Size == GiantSize.None) return false;
        var feet = Position + new Vector2(0, Visual is MonsterVisual m ? m.FeetY : 0f);
        // Square side is 128 * scale / 4, e.g. scale 2 gives 64; its bottom edge sits on the feet.
        var side = BigPickSize * MonsterVisual.ScaleOf(Size) / 4f;
        return new Rect2(feet.X - side / 2f, feet.Y - side, side, side).HasPoint(point);
    }

    //GiantSize.None = ordinary; bigger scales the sprite about its feet
    public GiantSize Size { get; set; } = GiantSize.None;
    public bool Shiny { get; set; }
    private Node2D Visual => GetNode<Node2D>("Visual");

    /// <summary>Where the figure's FEET are, in another CanvasItem's coordinates (the board layer's, which is how the placed tokens read it); falls back to origin for a bare visual.</summary>
    public Vector2 FeetIn(CanvasItem layer)
    {
        var toLayer = layer.GetGlobalTransform().AffineInverse();
        // Global feet point mapped into the layer's local space by its inverse transform.
        return toLayer * (Visual is MonsterVisual m ? m.GetGlobalTransform() * new Vector2(0f, m.FeetY) : GetGlobalTransform().Origin);
    }

    public void Configure(int dexId, Color primary, Color? secondary, string name, Facing facing,
        BodyStyle style, int seed)
    {
        //the visual IS the monster: apply the authored size/shiny before building it
        if (Visual is MonsterVisual mv) { mv.Size = Size; mv.Shiny = Shiny; }
        ((IUnitVisual)Visual).Configure(dexId, primary, secondary, name, facing, style, seed);
    }

    public void Configure(Species species, Facing facing, int seed) {
        // Remembered so Apply can rebuild with the same seed when the species changes.
        configuredSpecies = species.Name; configuredSeed = seed;
        Configure(species.Id, TypePalette.For(species.Type1),
          species.Type2 is {} t2 ? TypePalette.For(t2) : null, species.Name, facing, BodyStyleCatalog.For(species), seed);
    }

    public void Apply(UnitFrame frame, BattleScreen screen)
    {
        // Only views set up through a Species are rebuilt when the frame's species name differs;
        // the seed is kept and facing follows the team.
        if (configuredSpecies is not null && screen.Content.SpeciesBySimId.TryGetValue(frame.SpeciesId, out var sp)
         && sp.Name != configuredSpecies) Configure(sp, frame.Team == Team.A ? Facing.Right : Facing.Left, configuredSeed);
        var target = screen.ToScreen(frame.Position);
        // Measured before Position moves below: a first placement or a jump over MaxStep passes
        // 0, so the visual snaps instead of walking.
        var distance = target.DistanceTo(Position);
        ((IUnitVisual)Visual).Moved(new(
            (float)frame.Heading.X, (float)frame.Heading.Y), placed && distance <= MaxStep ? distance : 0f);
        ((IUnitVisual)Visual).Pose(frame.Motion, frame.Status, frame.Stunned);
        Position = target;
        placed = true;

        Visible = frame.Alpha > 0.0;

        if (frame.DotType is { } dot && frame.Flash > 0)
        {
            // a poison/burn tick: tint toward that type with the flash as weight
            var tint = TypePalette.For(dot);
            // Colour times float scales alpha too, so alpha is reset to 1; flash 0.5 lands halfway
            // from white to the boosted tint.
            Visual.Modulate = Colors.White.Lerp(tint * 1.5f, (float)frame.Flash) with { A = 1f };
        }
        else
        {
            // hit flash: white-ish spike fading
            var flash = 1f + (float)frame.Flash * 3f;
            Visual.Modulate = new Color(flash, flash, flash, 1f);
        }
        // With no flash, the status tint replaces both tints above; a flash always wins.
        if (frame.Status is not StatusCondition.None && frame.Flash <= 0)
            Visual.Modulate = Colors.White.Lerp(StatusStyle.Colour(frame.Status), 0.25f) with { A = 1f };

        // Multiplies on top of whichever tint was chosen.
        if (frame.Transformed) Visual.Modulate *= TransformTint;
        if (frame.Growth is { } g && Visual is MonsterVisual figure)
        {
            //flickers between the previous size and the new one; from growth 1 on the new size holds
            cameAs ??= Size;
            // Six slots over growth 0..1, e.g. g 0.2 gives slot 1 (odd, Big) and g 0.1 gives slot
            // 0 (the earlier size).
            var flicker = g >= 1.0 || (int)(g * GrowFlickers) % 2 == 1;
            var show = flicker ? GiantSize.Big : cameAs.Value;
            // Resize only when the shown size changes, not every frame.
            if (show != Size) { Size = show; figure.Resize(show); }
            //while still flickering, the new size is shown brighter
            if (flicker && g < 1.0) Visual.Modulate *= new Color(1.6f, 1.6f, 1.6f, 1f);
        }

        // casting wash: the spell's tint, fading with its ticks
        var washColor = Colors.White; float washPower = 0f;
        // No frame means no effects and a zero wash; if several casts match, the last one wins.
        foreach (var eff in screen.Frame?.Effects.OfType<SpellCasterEffect>() ?? Array.Empty<SpellCasterEffect>())
        {
            // Ticks 9 gives power 0.75; ticks 0 gives full power.
            var col = SpellArt.For(eff.SpellId).Tint;
            if (col is not null && eff.CasterId == frame.Id)
            { washColor = col.Value; washPower = 1f - (float)(eff.Ticks / 36.0); }
        }
        ((IUnitVisual)Visual).Wash(washColor, washPower);

        // SelfModulate fades only this node's own drawing (bars and marks), not the Visual child.
        SelfModulate = new Color(1, 1, 1, (float)frame.Alpha);

        // bar values for _Draw
        var newBar = new BarValues(frame.Team, frame.Hp, frame.MaxHp, frame.Shield, frame.Energy, frame.EnergyMax, frame.CastCut);
        // Stun stars, the sleep z and the freeze puff move with ArtClock, so these states redraw
        // every frame even with unchanged values.
        var needsMark = frame.Stunned || newBar.Ready ||
            frame.Status is StatusCondition.Slow or StatusCondition.Sleep;
        // Otherwise redraw only when a drawn value changes.
        if (needsMark || newBar != bar || frame.Stunned != stunned || frame.Buffs != buffs
            || frame.Status != status || frame.BlindChance != blindChance
            || (frame.EmpowerPercent, frame.EmpowerType) != empower)
        {
            bar = newBar; stunned = frame.Stunned; buffs = frame.Buffs;
            status = frame.Status; blindChance = frame.BlindChance;
            empower = (frame.EmpowerPercent, frame.EmpowerType);
            QueueRedraw();
        }
    }

    public override void _Process(double delta)
    {
        if (!ShowHealthBar) return;
        var before = trail.Fraction;
        // MaxHp 0 gives a fraction of 0 rather than dividing by zero.
        trail.Advance(bar.MaxHp == 0 ? 0 : (double)bar.Hp / bar.MaxHp, ArtClock.Step(delta));
        // Redraw only while the trail is still moving.
        if (trail.Fraction != before) QueueRedraw();
    }

    private static readonly Color TransformTint = new(1f, 0.82f, 0.92f, 1f);

    public override void _Draw()
    {
        if (!ShowHealthBar) return;

        //shield: a pale ring around the sprite while any shield remains
        if (bar.Shield > 0 && bar.MaxHp > 0)
        {
            // Opacity caps at full shield = MaxHp, e.g. half of MaxHp gives alpha 0.325.
            var f = Math.Min(1f, (float)bar.Shield / bar.MaxHp);
            DrawCircle(Vector2.Zero, 22f, new Color(0.8f, 0.9f, 1f, 0.15f + 0.35f * f));
            DrawArc(Vector2.Zero, 22f, 0, Mathf.Tau, 32, new Color(0.85f, 0.95f, 1f, 0.7f), 1.5f, true);
        }

        // bar + pips ALWAYS above the head: never drifts over the monster, clears Giants
        var barY = BarRise + (Visual is MonsterVisual m ? m.ExtraHeight : 0f);
        // The rect starts at -28, so the 56-wide bar is centred on the origin.
        var barTopLeft = new Vector2(-BarWidth / 2f, -barY);
        HealthBarArt.Draw(this, new Rect2(barTopLeft, new Vector2(BarWidth, BarHeight)), HpHeight, bar, trail.Fraction);

        // stunned: spinning stars above
        if (stunned)
        {
            var stunCenter = new Vector2(0, barTopLeft.Y - 8);
            for (int i = 0; i < 3; i++)
            {
                // 5 radians a second; the three stars sit 120 degrees apart on a flat ellipse,
                // IconSize wide and 4 high.
                var angle = (float)(ArtClock.Seconds * 1000.0 / 200.0) + i * Mathf.Tau / 3f;
                DrawStar(stunCenter + new Vector2(Mathf.Cos(angle) * IconSize, Mathf.Sin(angle) * 4), 5);
            }
        }

        // buff/debuff marks beside the bar: icons for raises, a red chevron for any lowering
        var x = 32f;     // right of the bar
        // Marks start just past the bar's right edge (28); each drawn mark moves x on by IconSize
        // so the rest pack leftward.
        var iconY = barTopLeft.Y + BarHeight / 2f;
        if (buffs.HasFlag(BuffFlags.Attack))
        {
            DrawTextureRect(AttackIcon, new Rect2(x, iconY - IconSize / 2f, IconSize, IconSize), false);
            x += IconSize;
        }
        if (buffs.HasFlag(BuffFlags.Defense))
        {
            DrawTextureRect(DefenseIcon, new Rect2(x, iconY - IconSize / 2f, IconSize, IconSize), false);
            x += IconSize;
        }
        if (buffs.HasFlag(BuffFlags.AttackSpeed))
        {
            for (int i = 0; i < 2; i++)
            {
                var cx = x + 2 + i * 5;
                DrawPolyline(new[] { new Vector2(cx, iconY - 4), new Vector2(cx + 4, iconY), new Vector2(cx, iconY + 4) }, MarkColour, 2f, true);
            }
            x += IconSize;
        }
        if (buffs.HasLowered())
        {
            DrawPolyline(new[] { new Vector2(x + 2, iconY - 2), new Vector2(x + 6, iconY + 2), new Vector2(x + 10, iconY - 2) }, UiPalette.Red, 2f, true);
            x += IconSize;
        }

        // empower: a pip for the boosted element
        if (empower.percent > 0)
        {
            StatusStyle.DrawEmpowerPip(this, new Vector2(x + 2, iconY - 5), empower.type, 10f);
        }

        // status pip + visual indicator (left of bar)
        if (status != StatusCondition.None)
        {
            StatusStyle.DrawPip(this, new Vector2(-40, iconY - 5), status, 10f);
            // Sleep z rises IconSize and fades over each second; the freeze puff shows for one
            // sixth of a second in every half second.
            var t = (float)ArtClock.Seconds;
            if (status == StatusCondition.Sleep)
            {
                // drifting z
                var k = t % 1f;
                PixelText.DrawOutlined(this, UiFonts.Kind.Value, new Vector2(8, barTopLeft.Y - 6 - IconSize * k), "z", UiPalette.White with { A = 1f - k });
            }
            else if (status == StatusCondition.Slow && (int)(t * 6) % 3 == 0)
            {
                // brief steam puff
                DrawPolyline(new[] { new Vector2(12, -12), new Vector2(8, -6), new Vector2(14, -4), new Vector2(10, 2) }, StatusStyle.Colour(StatusCondition.Slow), 2f, true);
            }
        }

        // Blind: a pip left of the status pip
        if (blindChance > 0)
        {
            // Shift 12 left when the status pip already holds -40.
            var bx = -40f - (status != StatusCondition.None ? 12f : 0f);
            StatusStyle.DrawBlindPip(this, new Vector2(bx, iconY - 5), 10f);
        }
    }

    private void DrawStar(Vector2 centre, float radius)
    {
        var points = new Vector2[10];
        for (int i = 0; i < 10; i++)
        {
            var r = i % 2 == 0 ? radius : radius * 0.45f;
            // Ten points alternate outer and 0.45 inner radius, 36 degrees apart, starting
            // straight up.
            var angle = -Mathf.Pi / 2 + i * Mathf.Pi / 5;
            points[i] = centre + new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
        }
        DrawColoredPolygon(points, MarkColour);
    }
}
