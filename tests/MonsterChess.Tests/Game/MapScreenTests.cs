using Godot;
using MonsterChess.Content;
using MonsterChess.Game;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Combat;
using Xunit;

namespace MonsterChess.Tests.Game;

/// <summary>A run's map screen drawn by the stand-in's loop, as the engine would draw it.</summary>
public class MapScreenTests
{
    /// <summary>A run with its starter chosen that has travelled to <paramref name="nodes"/> nodes, fighting at each but the last.</summary>
    private static RoguelikeRun Travelled(int nodes)
    {
        var run = new RoguelikeRun(1, GameData.Catalog, Tms.Library, GameData.Run, GameData.Amulets, GameData.Events,
            null, null, GameData.Squads);
        Assert.True(run.ChooseStarter(run.Starters[0]).Ok);
        for (var i = 0; i < nodes; i++)
        {
            Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
            if (i == nodes - 1) break;
            var prepared = run.TryStartBattle(out var started);
            Assert.True(started.Ok, started.Reason);
            run.ResolveBattle(BattleSimulator.Run(prepared!.Setup));
            Assert.Equal(RunPhase.OnMap, run.Phase);
        }
        return run;
    }

    private static MapScreen Drawn(RoguelikeRun run)
    {
        var screen = new MapScreen(run);
        new SceneTree(screen).Step(1.0 / 60);
        return screen;
    }

    private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        var t = Math.Clamp(((p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y)) / (b - a).Length() / (b - a).Length(), 0f, 1f);
        return p.DistanceTo(a + (b - a) * t);
    }

    [Fact]
    public void MapPathsGildsTheWalkedLegsAndPulsesRingsAroundEachReachableNode()
    {
        var run = Travelled(3);
        var rects = Drawn(run).GetChildren().OfType<MapPaths>().Single().DrawCommands.Cast<DrawRectCommand>().ToList();

        // Solid gold 4-px dots, 2 px apart, run the length of each walked leg between the icons, and nowhere else.
        var gold = new Color("f8d030");
        var dots = rects.Where(r => r.Color == gold && r.Rect.Size == new Vector2(4f, 4f)).Select(r => r.Rect.Position + new Vector2(2f, 2f)).ToList();
        var legs = run.Visited.Zip(run.Visited.Skip(1), (a, b) => (From: run.Map.Node(a), To: run.Map.Node(b))).ToList();
        Assert.Equal(2, legs.Count);
        var ends = legs.Select(l => (A: MapScreen.CentreOf(run.Map, l.From), B: MapScreen.CentreOf(run.Map, l.To))).ToList();
        Assert.All(dots, d => Assert.Contains(ends, e => DistanceToSegment(d, e.A, e.B) <= 2f));
        foreach (var (leg, (a, b)) in legs.Zip(ends))
        {
            var open = a.DistanceTo(b) - MapScreen.IconSize(leg.From.Kind) / 2f - MapScreen.IconSize(leg.To.Kind) / 2f - 2f;
            Assert.True(dots.Count(d => DistanceToSegment(d, a, b) <= 2f) >= open / 2f);
        }

        // Each node the run can reach next sits at the centre of rings of 2-px rows in its kind's colour.
        var reachable = run.ReachableNodes();
        Assert.NotEmpty(reachable);
        foreach (var node in reachable)
        {
            var centre = MapScreen.CentreOf(run.Map, node);
            var colour = MapScreen.Colour(node.Kind);
            var ring = rects.Where(r => r.Rect.Size.Y == 2f && r.Color with { A = 1f } == colour
                && r.Rect.Position.DistanceTo(centre) < 50f).ToList();
            // Two alphas: a faint disc and a bright ring round it.
            Assert.Equal(2, ring.Select(r => r.Color.A).Distinct().Count());
            var (left, right) = (ring.Min(r => r.Rect.Position.X), ring.Max(r => r.Rect.End.X));
            var (top, bottom) = (ring.Min(r => r.Rect.Position.Y), ring.Max(r => r.Rect.End.Y));
            Assert.Equal(centre, new Vector2((left + right) / 2f, (top + bottom) / 2f));
            Assert.True(right - left > MapScreen.IconSize(node.Kind), "the ring lies outside the icon");
        }
    }

    [Fact]
    public void MapLeadStandsOnTheCurrentNodeOrBeforeTheFirstTravelAtThePanelsEdgeAndFollowsThePartysHead()
    {
        // The lead's feet are the centre of its shadow's rows.
        static (Vector2 Feet, DrawTextureRectRegionCommand Sprite) Lead(MapScreen screen)
        {
            var lead = screen.GetChildren().OfType<MapLead>().Single();
            var shadow = lead.DrawCommands.OfType<DrawRectCommand>().Select(c => c.Rect).ToList();
            var feet = new Vector2((shadow.Min(r => r.Position.X) + shadow.Max(r => r.End.X)) / 2f,
                (shadow.Min(r => r.Position.Y) + shadow.Max(r => r.End.Y)) / 2f);
            return (feet, lead.DrawCommands.OfType<DrawTextureRectRegionCommand>().Single());
        }

        var run = Travelled(3);
        var (feet, sprite) = Lead(Drawn(run));
        Assert.Same(SpriteSheets.For(run.Party.Monsters[0].SpeciesId), sprite.Texture);
        var here = MapScreen.CentreOf(run.Map, run.CurrentNode!);
        var half = MapScreen.IconSize(run.CurrentNode!.Kind) / 2f;
        Assert.Equal(here.X, feet.X);
        Assert.InRange(feet.Y, here.Y - half, here.Y + half);

        run = Travelled(0);
        var screen = new MapScreen(run);
        var tree = new SceneTree(screen);
        tree.Step(1.0 / 60);
        (feet, _) = Lead(screen);
        var first = run.ReachableNodes()[0];
        var level = MapScreen.CentreOf(run.Map, first).Y;
        Assert.InRange(feet.X, MapScreen.MapPanel.Position.X, MapScreen.MapPanel.Position.X + 64f);
        Assert.InRange(feet.Y, level - MapScreen.IconSize(first.Kind) / 2f, level + MapScreen.IconSize(first.Kind) / 2f);

        // Another monster at the party's head takes the starter's place on the map.
        Assert.True(run.Party.Recruit(133, 5, out _).Ok);
        Assert.True(run.Party.Sell(run.Party.Monsters[0].Id).Ok);
        tree.Step(1.0 / 60);
        Assert.Same(SpriteSheets.For(133), Lead(screen).Sprite.Texture);
    }
}
