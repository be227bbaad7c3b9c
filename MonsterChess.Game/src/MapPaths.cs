/*
 * Draws the map's connection trails and the glow around the current node and every reachable node,
 * redrawing each frame from the run's state. _Draw first marks each leg walked from consecutive
 * Visited ids, then draws every edge through Trail, then the rings through PixelRing. Both helpers
 * snap to the 2-pixel grid, so colour and radius change but the drawn shapes never blur. The
 * breath and pulse both take their phase from the time this object accumulates in _Process.
 */
namespace MonsterChess.Game;

using System.Collections.Generic;
using Godot;
using MonsterChess.Meta.Run;

/// <summary>
/// The dotted trail, transcribed from MapScreen.gd _draw_connections: the legs walked are solid gold, the node
/// you are standing on breathes inside a gold ring, onward legs from that node are bright, the rest faint; both
/// of those are dotted. Dots snap to a 2-pixel grid, and the pulse steps in 2-pixel rings so its width never
/// swims. Phase is this object's own clock.
/// </summary>
public partial class MapPaths : Control
{
    const float DotSize = 4f;
    const float DotGap = 8f;
    const float PulseSeconds = 1.6f;
    const float BreathSeconds = 3f;

	static readonly Color Taken = new("f8d030");
    static readonly Color Onward = new(1f, 1f, 1f, 0.9f);
    static readonly Color Faint = new(1f, 1f, 1f, 0.22f);

    float time;
	
    RoguelikeRun run;

    public static MapPaths For(RoguelikeRun run) => new()
    {
        run = run,
        MouseFilter = MouseFilterEnum.Ignore,
    };

    public override void _Ready() => SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
    public override void _Process(double delta) { time += (float)ArtClock.Step(delta); QueueRedraw(); }

    public override void _Draw()
    {
        // Legs are directed pairs, so an edge counts as taken only when it was walked from node to
        // next.
        var walked = new HashSet<(int, int)>();
        for (var i = 1; i < run.Visited.Count; i++) walked.Add((run.Visited[i - 1], run.Visited[i]));

        foreach (var node in run.Map.Nodes)
            foreach (var next in node.Next)
            {
                var isTaken = walked.Contains((node.Id, next));
                // Taken wins over onward, so a walked leg leaving the current node stays gold.
                var isOnward = run.CurrentNode?.Id == node.Id;
                Trail(node, run.Map.Node(next), isTaken ? Taken : isOnward ? Onward : Faint, isTaken);
            }

        if (run.CurrentNode is { } here)
        {
            // Breath runs 0..1 over BreathSeconds, making the halo alpha swing between 0.12 and
            // 0.28.
            var breath = 0.5f + 0.5f * Mathf.Sin(time * Mathf.Tau / BreathSeconds);
            var centre = MapScreen.CentreOf(run.Map, here);
            var inner = MapScreen.IconSize(here.Kind) / 2f + 5f;
            PixelRing(centre, 0f, inner + 8f, Taken with { A = 0.12f + 0.16f * breath });
            PixelRing(centre, inner - 4f, inner + 4f, Taken);
        }

        var pulse = 0.5f + 0.5f * Mathf.Sin(time * Mathf.Tau / PulseSeconds);
        foreach (var node in run.ReachableNodes())
        {
            var colour = MapScreen.Colour(node.Kind);
            var centre = MapScreen.CentreOf(run.Map, node);
            var radius = MapScreen.IconSize(node.Kind) / 2f;
            // Rounding half the growth then doubling it keeps the ring moving in whole 2-pixel
            // jumps instead of sliding.
            var grown = Mathf.Round(3f * pulse / 2f) * 2f;
            PixelRing(centre, 0f, radius + 6f + grown, colour with { A = 0.18f + 0.17f * pulse });
            PixelRing(centre, radius + 3f + grown, radius + 5f + grown, colour with { A = 0.55f + 0.45f * pulse });
        }
	}

    /// <summary>The pixel disc between two radii, drawn as shared horizontal runs, never a stepped circle outline.</summary>
    void PixelRing(Vector2 centre, float inner, float outer, Color colour)
    {
        var snapped = ArtGrid.Snap(centre);
        // Rows are 2 pixels tall and sampled at their centres; with inner 0 and outer 4 the
        // offsets are -3, -1, 1 and 3, giving runs 4, 8, 8 and 4 pixels wide.
        var steps = Mathf.CeilToInt(outer / 2f);
        for (var step = -steps; step < steps; step++)
        {
            var offset = (step + 0.5f) * 2f;
            if (Mathf.Abs(offset) >= outer) continue;
            var half = Mathf.Sqrt(outer * outer - offset * offset);
            var hole = Mathf.Abs(offset) < inner ? Mathf.Sqrt(inner * inner - offset * offset) : 0f;
            // Edges are counted in 2-pixel units so the mirrored left and right runs meet exactly
            // at the centre.
            var leftEdge = Mathf.RoundToInt(hole / 2f);
            var rightEdge = Mathf.RoundToInt(half / 2f);
            if (rightEdge <= leftEdge) continue;
            var y = snapped.Y + step * 2f;
            var width = (rightEdge - leftEdge) * 2f;
            DrawRect(new Rect2(snapped.X + leftEdge * 2f, y, width, 2), colour);
            DrawRect(new Rect2(snapped.X - rightEdge * 2f, y, width, 2), colour);
        }
    }

    void Trail(MapNode from, MapNode to, Color colour, bool solid)
    {
        var a = MapScreen.CentreOf(run.Map, from);
        var b = MapScreen.CentreOf(run.Map, to);
        var direction = (b - a).Normalized();
        // Trails start and stop 1 pixel beyond each icon's radius so dots never cover an icon.
        var start = a + direction * (MapScreen.IconSize(from.Kind) / 2f + 1f);
        var end = b - direction * (MapScreen.IconSize(to.Kind) / 2f + 1f);
        var length = start.DistanceTo(end);
        // A 2-pixel step with 4-pixel dots makes the dots overlap, so a solid trail reads as an
        // unbroken line.
        var step = solid ? 2f : DotGap;
        var dot = new Vector2(DotSize, DotSize);
        for (var travelled = 0f; travelled <= length; travelled += step)
        {
            var centre = ArtGrid.Snap(start + direction * travelled);
            DrawRect(new Rect2(centre - dot / 2f, dot), colour);
        }
    }
}
