using Godot;
using MonsterChess.Content;
using MonsterChess.Game;
using MonsterChess.Playback;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Game;

/// <summary>A simulated battle of shipped species played on a BattleScreen, one sim tick per engine frame.</summary>
public class BattleScreenTests
{
    private static readonly GameContent Content = GameContent.Build();

    // Seed 15: lapras confuses a foe, butterfree's gust lands a flying-typed burst, and units walk.
    private static readonly BattlePlayback Playback = new(BattleSimulator.Run(new BattleSetup(
        [Place(12, 16, 2, 2), Place(107, 10, 4, 3)], [Place(133, 10, 3, 5), Place(131, 10, 3, 7)], 15)).Events);

    private static UnitPlacement Place(int dexId, int level, int column, int row)
    {
        var species = Content.Catalog.ById(dexId);
        var moves = Content.Catalog.JoiningMoves(species, level, new DeterministicRandom(1));
        return new(Content.Catalog.ToUnitSpec(species, level, moves), column, row);
    }

    /// <summary>Runs the battle to its end, handing each frame to <paramref name="check"/>.</summary>
    private static void Play(Action<BattleScreen, PlaybackFrame> check)
    {
        var screen = new BattleScreen(Content, 1, Playback);
        var tree = new SceneTree(screen);
        while (!screen.Finished)
        {
            tree.Step(1.0 / 30);
            check(screen, screen.Frame!);
        }
    }

    [Fact]
    public void UnitViewsFollowTheFramesRedrawingTheirBarsAndStatusPips()
    {
        var hpBefore = new Dictionary<int, int>();
        int falls = 0, pips = 0;
        Play((screen, frame) =>
        {
            foreach (var unit in frame.Units)
            {
                var view = screen.GetNode<UnitView>($"Unit{unit.Id}");
                Assert.Equal(screen.ToScreen(unit.Position), view.Position);
                Assert.Equal(unit.Alpha > 0, view.Visible);
                var rects = view.DrawCommands.OfType<DrawRectCommand>().ToList();
                if (unit.Alpha > 0 && unit.Hp > 0 && unit.Hp < hpBefore.GetValueOrDefault(unit.Id, unit.Hp))
                {
                    // The HP fill, in the team's colour, is cut to the new HP on the 56-px bar.
                    var team = unit.Team == Team.A ? UiPalette.HpLight : UiPalette.Red;
                    var fill = rects.Single(r => r.Color == team);
                    Assert.Equal(Mathf.Round(56f * (float)BarMath.Fill(unit.Hp, unit.Shield, unit.MaxHp).Hp), fill.Rect.Size.X);
                    falls++;
                }
                if (unit.Alpha > 0 && unit.Status != StatusCondition.None)
                {
                    // The pip stands left of the bar, filled with the condition's tint inside its ink edge.
                    Assert.Contains(rects, r => r.Color == StatusStyle.Colour(unit.Status) && r.Rect.Position.X == -39f);
                    pips++;
                }
                hpBefore[unit.Id] = unit.Hp;
            }
        });
        Assert.True(falls > 0 && pips > 0, $"{falls} HP falls, {pips} status frames");
    }

    [Fact]
    public void KickLayerDrawsABurstForEachLiveKick()
    {
        int steps = 0, typed = 0;
        Play((screen, frame) =>
        {
            var specks = screen.GetNode<KickLayer>("Kicks").DrawCommands.OfType<DrawRectCommand>().ToList();
            var liveSteps = frame.Scenery.Kicks.Where(k => k.Kind == KickKind.Step && k.Ticks < 8).ToList();
            // A landing bursts for 8 ticks once its spell has hit, after the flight of a spell with a missile.
            var landings = frame.Scenery.Kicks.Where(k => k.Kind == KickKind.Landing && frame.Effects.OfType<SpellHit>()
                .Any(h => h.To == HexLayout.ToPoint(k.Hex) && h.Ticks == k.Ticks
                    && k.Ticks - (SpellArt.For(h.SpellId).Missile is null ? 0 : 10) is >= 0 and < 8)).ToList();
            if (liveSteps.Count == 0 && landings.Count == 0)
            {
                Assert.Empty(specks);
                return;
            }
            // A step burst throws 6 to 8 specks, a landing 10 to 12 and more when typed; all rise from the feet of a kicked hex.
            Assert.InRange(specks.Count, 6 * liveSteps.Count + 10 * landings.Count, 8 * liveSteps.Count + 16 * landings.Count);
            var feet = liveSteps.Concat(landings).Select(k => screen.ToScreen(HexLayout.ToPoint(k.Hex)) + new Vector2(0, 18)).ToList();
            Assert.All(specks, s => Assert.Contains(feet, f => f.DistanceTo(s.Rect.Position) < 80f));
            steps += liveSteps.Count;
            // The gust's landing adds specks in the flying colour.
            var flying = TypePalette.For(ElementType.Flying);
            if (specks.Any(s => s.Color with { A = 1f } == flying)) typed++;
        });
        Assert.True(steps > 0 && typed > 0, $"{steps} step kicks, {typed} typed frames");
    }
}
