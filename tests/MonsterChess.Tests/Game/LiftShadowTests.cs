using Godot;
using MonsterChess.Game;
using Xunit;

namespace MonsterChess.Tests.Game;

public class LiftShadowTests
{
    [Fact]
    public void RowsRunFiveEightNineNineEightFiveArtPixelsFromAGridStart()
    {
        var piece = new Node2D { Position = new Vector2(101f, 57f) };
        var shadow = new LiftShadow();
        piece.AddChild(shadow);
        new SceneTree(piece).Step(1.0 / 60);

        var rows = shadow.DrawCommands.Cast<DrawRectCommand>().Select(c => c.Rect).ToList();
        Assert.Equal(new[] { 20f, 32f, 36f, 36f, 32f, 20f }, rows.Select(r => r.Size.X));
        Assert.All(rows, r => Assert.Equal(2f, r.Size.Y));
        Assert.Equal(new[] { -6f, -4f, -2f, 0f, 2f, 4f }, rows.Select(r => r.Position.Y - 1f));
        // The rows are centred on the node and start on the 2-px grid: the node's odd position is shifted by one pixel.
        Assert.All(rows, r => Assert.Equal(-r.Size.X / 2f + 1f, r.Position.X));
        Assert.All(rows, r => Assert.Equal(0f, (piece.Position.X + r.Position.X) % 2f));
    }
}
