namespace MonsterChess.Game;
using System.Linq;
using Godot;
using MonsterChess.Meta.Run;
/// <summary>
/// The lead monster walking on the roguelike world map (MapScreen.gd _build_player_sprite).
/// It stands on the node the party is at, or at the panel's left edge level with the first node the party can
/// reach from there, always on the map panel, never over blank backdrop. The foot is snapped to a 2-pixel grid
/// so the integer-scaled frame is the same whole-pixel sprite every moment (no half-pixel smear).
/// The shadow is an ellipse stepped from two-pixel rows.
/// </summary>
public partial class MapLead : Control
{
    const int SpriteScale = 2;
    const float StepSeconds = 0.5f;
    const float Sink = 6f;
    const float PanelPad = 4f;
    const float Beside = 4f;
    const float BesideDrop = 12f;
    static readonly Color Shadow = new(0f, 0f, 0f, 0.35f);

	int dexId;
	int frame;
	Rect2I art;
	RoguelikeRun run;

    public static MapLead For(RoguelikeRun run)
    {
        if (run.Party.Monsters.Count == 0) return null;
        var id = run.Party.Monsters[0].SpeciesId;
        if (!SpriteSheets.Has(id)) return null;
        return new MapLead
        {
            run = run, dexId = id, frame = SpriteSheets.FrameSize(id),
            art = SpriteSheets.FacingBounds(id, pokemer: false) ?? new Rect2I(8, 8, 32, 32),
            MouseFilter = MouseFilterEnum.Ignore,
            TextureFilter = TextureFilterEnum.Nearest,
        };
	}

    public override void _Ready() => SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
    public override void _Process(double delta) => QueueRedraw();

    public override void _Draw()
    {
        var panel = MapScreen.MapPanel;
        var drawn = art.Size.Y * SpriteScale;
		var half = art.Size.X * SpriteScale / 2f;
      
		Vector2 foot;
        if (run.CurrentNode is { } current)
        {
            var centre = MapScreen.CentreOf(run.Map, current);
            var drop = MapScreen.IconSize(current.Kind) / 2f;
            foot = new Vector2(centre.X, centre.Y - drop + Sink);
			
			// If the sprite's top would rise above the panel's padded top, stand it to the left of
			// the node's icon, dropped by BesideDrop, so the whole sprite stays on the map.
			if (foot.Y - drawn < panel.Position.Y + PanelPad)
				foot = new Vector2(centre.X - drop - Beside - half, centre.Y + BesideDrop);
        }
        else
        {
            var target = run.ReachableNodes().FirstOrDefault();
            if (target == null) return;
            var centre = MapScreen.CentreOf(run.Map, target);
            foot = new Vector2(panel.Position.X + PanelPad + half, centre.Y - MapScreen.IconSize(target.Kind) / 2f + Sink);
        }
		
        // Keeps the sprite's top (foot minus drawn height) at least PanelPad inside the panel,
        // whichever branch set the foot.
        foot.Y = Mathf.Max(foot.Y, panel.Position.Y + PanelPad + drawn);
        foot = ArtGrid.Snap(foot);

		Ellipse(foot, half * 0.8f, 6f, Shadow);
		
		// Alternates between frame columns 0 and 1 every StepSeconds, taken from the third row of
		// the sheet.
		int column = (int)(ArtClock.Seconds / StepSeconds) % 2;
		var source = new Rect2(column * frame, 2 * frame, frame, frame);	
		// Puts the bottom centre of the art bounds on the foot. With the fallback bounds (8, 8,
		// 32, 32) the offset is (24, 40) × 2 = (48, 80).
		var position = foot - new Vector2(art.Position.X + art.Size.X / 2f, art.End.Y) * SpriteScale;
		DrawTextureRectRegion(SpriteSheets.For(dexId), new Rect2(ArtGrid.Snap(position), new Vector2(frame, frame) * SpriteScale), source);
    }

	void Ellipse(Vector2 centre, float radiusX, float radiusY, Color colour)
    {
        // Two-pixel rows. For radiusY 6 there are rows -3 to 2, with fractions ±0.83, ±0.5 and
        // ±0.17.
        var rows = Mathf.CeilToInt(radiusY / 2f);
        for (var row = -rows; row < rows; row++)
        {
            var fraction = (row + 0.5f) * 2f / radiusY;
            if (Mathf.Abs(fraction) >= 1f) continue;
            // The half width is rounded to an even number, so every row is a whole number of
            // two-pixel cells.
            var half = Mathf.Round(radiusX * Mathf.Sqrt(1f - fraction * fraction) / 2f) * 2f;
            DrawRect(new Rect2(centre.X - half, centre.Y + row * 2f, 2f * half, 2f), colour);
        }
    }
}
