using Godot;
using MonsterChess.Game;
using MonsterChess.Meta.Run;
using Xunit;

namespace MonsterChess.Tests.Game;

/// <summary>The game started as the engine starts it: Main as the root of the stand-in's scene tree, 60 frames a second.</summary>
public class MainTests
{
    private const double Dt = 1.0 / 60;

    [Fact]
    public void MainShowsTheMapPlaysTheFirstBattleBackAndReturnsToTheMovedOnRun()
    {
        var main = new Main();
        var tree = new SceneTree(main);
        var clock = ArtClock.Seconds;
        var frames = 0;
        void Step() { tree.Step(Dt); frames++; }

        // The bot chooses the starter and travels; the map is drawn with its trail and the lead on it.
        while (main.Battle is null && frames < 10) Step();
        var battle = main.Battle!;
        Assert.NotNull(battle);
        Assert.Equal((RunPhase.Battle, 1), (main.Run.Phase, main.Run.Visited.Count));
        Assert.NotEmpty(main.Map.GetChildren().OfType<MapPaths>().Single().DrawCommands);
        Assert.Single(main.Map.GetChildren().OfType<MapLead>().Single().DrawCommands.OfType<DrawTextureRectRegionCommand>());
        Assert.False(main.Map.Visible);

        // The battle is played back: each unit of the sampled frame has its view, and the views draw their bars.
        int drawnViews = 0, kicks = 0;
        while (main.Battle is not null && frames < 3000)
        {
            Step();
            if (main.Battle is null) break;
            var views = battle.GetChildren().OfType<UnitView>().ToList();
            Assert.All(battle.Frame!.Units, u => Assert.Contains(views, v => v.Name == $"Unit{u.Id}"));
            drawnViews = Math.Max(drawnViews, views.Count(v => v.IsVisibleInTree() && v.DrawCommands.Count > 0));
            kicks += battle.GetNode<KickLayer>("Kicks").DrawCommands.Count;
        }
        Assert.Null(main.Battle);
        Assert.True(drawnViews >= 2 && kicks > 0, $"{drawnViews} views drawn, {kicks} dust specks");

        // The run settled the battle: it is back on the map (or lost), which is shown again without the battle.
        Assert.NotNull(main.Report);
        Assert.Contains(main.Run.Phase, new[] { RunPhase.OnMap, RunPhase.Lost });
        Assert.Equal(1, main.Run.Journal.Entries.Count(e => e.Name == "ResolveBattle"));
        Assert.True(main.Map.Visible);
        Assert.DoesNotContain(battle, main.GetChildren());
        Assert.Equal(clock + frames * Dt, ArtClock.Seconds, 6);
    }
}
