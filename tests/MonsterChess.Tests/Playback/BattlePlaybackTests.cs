/*
 * Runs one small battle with seed 7, with two units on the first side against one foe, and checks
 * that BattlePlayback samples its events into matching frames. The tests cover positions,
 * headings, health, flashes, fades and walk effects. The recording and its playback are static, so
 * every test reads the same events through Events<T> and samples single units through At.
 */
using MonsterChess.Playback;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Playback;

public class BattlePlaybackTests
{
    /// <summary>A walked spell: it flies along a walk line and hurts every foe it passes.</summary>
    private sealed class Bolt : IBehaviour
    {
        private static readonly MoveSpec Move = new("Bolt", ElementType.Electric, 60, MoveCategory.Special);
        public string Id => "bolt";
        /// <summary>
        /// Marks the spell as walked, which the walk test relies on when it looks for an Up
        /// ProjectileLaunched event.
        /// </summary>
        public bool Walks => true;
        /// <summary>
        /// Invoke does nothing, so all of the spell's damage comes through Strike.
        /// </summary>
        public void Invoke(SpellContext context) { }
        public void Strike(SpellContext context, IReadOnlyList<Unit> victims)
        {
            // Each victim in the list takes one hit with the same MoveSpec.
            foreach (var victim in victims) context.DealDamage(victim, Move);
        }
    }

    // A ranged caster four rows above the foe (the foe is the fourth step of the caster's Up
    // walk), a melee runner that has to walk, and a ranged foe that stands its ground.
    private static readonly UnitPlacement Zapper = new(new UnitSpec("zapper", ElementType.Electric, null,
        new UnitStats(60, 20, 20, 30, 20, 10, 10, 20, 20, 4),
        new MoveSpec("Spark", ElementType.Electric, 30, MoveCategory.Special), [new Bolt()]), 3, 2);
    private static readonly UnitPlacement Runner = new(new UnitSpec("runner", ElementType.Normal, null,
        new UnitStats(50, 30, 20, 10, 20, 100, 10, 15, 10, 1),
        new MoveSpec("Tackle", ElementType.Normal, 40)), 0, 0);
    private static readonly UnitPlacement Brute = new(new UnitSpec("brute", ElementType.Rock, null,
        new UnitStats(120, 30, 20, 10, 20, 100, 10, 20, 20, 4),
        new MoveSpec("Rock Throw", ElementType.Rock, 40)), 3, 6);

    /// <summary>
    /// Seed 7 fixes the random rolls, so the events are the same on every run. Unit ids follow
    /// placement order (Zapper 0, Runner 1, Brute 2), and the tests index Sample(0).Units by them.
    /// </summary>
    private static readonly BattleResult Fought = BattleSimulator.Run(new BattleSetup([Zapper, Runner], [Brute], 7));
    private static readonly BattlePlayback Playback = new(Fought.Events);

    /// <summary>
    /// Ticks may be fractional. Single throws if the id is missing or repeated in the frame.
    /// </summary>
    private static UnitFrame At(double tick, int id) => Playback.Sample(tick).Units.Single(u => u.Id == id);

    private static List<T> Events<T>() => Fought.Events.OfType<T>().ToList();

    /// <summary>
    /// Positions come from double arithmetic, so they are compared within 1e-9 rather than for
    /// equality.
    /// </summary>
    private static void Near(BoardPoint expected, BoardPoint actual) =>
        Assert.True(expected.DistanceTo(actual) < 1e-9, $"expected {expected}, got {actual}");

    [Fact]
    public void SamplesTheWholeBattleAndNamesTheWinnerOnlyAtTheEnd()
    {
        // Single also checks that the recording holds exactly one BattleEnded.
        var ended = Events<BattleEnded>().Single();
        Assert.True(Playback.EndTick >= ended.Tick);
        // Half-tick steps also cover samples between events: every frame keeps the asked tick, all
        // three units, and a null winner before the BattleEnded tick.
        for (var t = 0.0; t <= Playback.EndTick; t += 0.5)
        {
            var frame = Playback.Sample(t);
            Assert.Equal(t, frame.Tick);
            Assert.Equal(3, frame.Units.Count);
            Assert.Equal(t >= ended.Tick ? Fought.Winner : null, frame.Winner);
        }
        // A sample past the end is clamped to EndTick.
        Assert.Equal(Playback.EndTick, Playback.Sample(Playback.EndTick + 100).Tick);
    }

    [Fact]
    public void UnitsAppearOnTheirPlacedHexesFacingTheOtherSide()
    {
        var placed = new[] { Zapper, Runner, Brute };
        var start = Playback.Sample(0).Units;
        for (var id = 0; id < placed.Length; id++)
        {
            // A placement's column and row go through FromOffset and then HexLayout.ToPoint. Each
            // unit starts at full HP with alpha 1.
            Near(HexLayout.ToPoint(BoardGeometry.FromOffset(placed[id].Column, placed[id].Row)), start[id].Position);
            Assert.Equal((placed[id].Spec.SpeciesId, placed[id].Spec.Stats.MaxHp, 1.0),
                (start[id].SpeciesId, start[id].Hp, start[id].Alpha));
        }
        // Zapper on row 2 heads +Y toward Brute on row 6, and Brute heads -Y back.
        Assert.Equal(new BoardPoint(0, 1), start[0].Heading);
        Assert.Equal(new BoardPoint(0, -1), start[2].Heading);
    }

    [Fact]
    public void UnitsGlideFromHexToHex()
    {
        var moves = Events<UnitMoved>();
        Assert.NotEmpty(moves);
        var first = moves[0];
        var from = HexLayout.ToPoint(first.From);
        var to = HexLayout.ToPoint(first.To);
        // At the move's own tick the unit is still on its from hex but already faces the unit
        // vector toward to.
        var starting = At(first.Tick, first.UnitId);
        Near(from, starting.Position);
        Near((to - from) * (1 / from.DistanceTo(to)), starting.Heading);
        // Four ticks later it is nearer to the target hex without being on it, so the step is
        // drawn as a glide and not a jump.
        Assert.True(At(first.Tick + 4, first.UnitId).Position.DistanceTo(to) < from.DistanceTo(to));

        // In the end every unit stands on the hex its last move took it to.
        foreach (var spawned in Events<UnitSpawned>())
        {
            // A unit that never moved must end on its spawn hex.
            var hex = moves.LastOrDefault(m => m.UnitId == spawned.UnitId)?.To ?? spawned.At;
            Near(HexLayout.ToPoint(hex), At(Playback.EndTick, spawned.UnitId).Position);
        }
    }

    [Fact]
    public void HitsFlashAndTheBarSettlesOnTheHealthLeft()
    {
        var hits = Events<DamageDealt>();
        Assert.NotEmpty(hits);
        var first = hits[0];
        // The target's max HP is read from the tick-0 frame, and it still shows that one tick
        // before the hit.
        Assert.Equal(Playback.Sample(0).Units[first.TargetId].MaxHp, At(first.Tick - 1, first.TargetId).Hp);
        Assert.Equal(1.0, At(first.Tick, first.TargetId).Flash);
        Assert.Contains(Playback.Sample(first.Tick).Effects, e => e is DamageNumber n && n.Amount == first.Amount);

        // The last RemainingHp per target is the health the bar must end on.
        foreach (var hurt in hits.GroupBy(d => d.TargetId))
            Assert.Equal(hurt.Last().RemainingHp, At(Playback.EndTick, hurt.Key).Hp);
    }

    [Fact]
    public void FaintedUnitsFadeOut()
    {
        var deaths = Events<UnitDied>();
        Assert.NotEmpty(deaths);
        foreach (var died in deaths)
        {
            Assert.Equal(1.0, At(died.Tick, died.UnitId).Alpha);
            var fading = At(died.Tick + 9, died.UnitId);
            // The fade runs 18 ticks: 9 ticks after dying, alpha and FaintAge are both 9/18 = 0.5,
            // and at 18 alpha reaches 0.
            Assert.Equal((0.5, 0.5), (fading.Alpha, fading.Motion.FaintAge!.Value));
            Assert.Equal(0.0, At(died.Tick + 18, died.UnitId).Alpha);
        }
    }

    [Fact]
    public void AnUpWalkIsDrawnDownTheScreenAlongItsSteps()
    {
        var launch = Events<ProjectileLaunched>().First(l => l.Direction == WalkDirection.Up);
        Assert.Equal(new BoardPoint(0, 1), At(launch.Tick, launch.CasterId).Heading);
        var steps = WalkPath.Steps(launch.From, launch.Direction);
        for (var k = 1; k <= launch.Steps; k++)
        {
            // The head reaches step k at 6·k ticks after launch, and exactly one WalkEffect is
            // live then.
            var head = Playback.Sample(launch.Tick + 6 * k).Effects.OfType<WalkEffect>().Single();
            // The head sits level with the step's hexes, between the two of an odd step.
            foreach (var hex in steps[k - 1])
            {
                var cell = HexLayout.ToPoint(hex);
                Assert.Equal(cell.Y, head.Position.Y, 9);
                // The X slack of sqrt(3)/2 lets the head sit between the two hexes of an odd step.
                Assert.True(Math.Abs(cell.X - head.Position.X) <= Math.Sqrt(3) / 2 + 1e-9);
            }
        }
    }

    [Theory]
    [InlineData(WalkDirection.Right, 1, 0)]
    [InlineData(WalkDirection.Left, -1, 0)]
    [InlineData(WalkDirection.Up, 0, 1)]
    [InlineData(WalkDirection.Down, 0, -1)]
    public void WalkHeadingsMatchTheBoardLayout(WalkDirection direction, double x, double y)
    {
        Assert.Equal(new BoardPoint(x, y), BattlePlayback.Heading(direction));
        // Two steps from the middle of the board land on one hex, two step lengths along the heading.
        var from = BoardGeometry.FromOffset(3, 4);
        var second = WalkPath.Steps(from, direction)[1].Single();
        // Step length depends on direction. Two steps from column 3, row 4 must land exactly on
        // the second step's single hex.
        Near(HexLayout.ToPoint(from) + BattlePlayback.Heading(direction) * (2 * BattlePlayback.WalkStepLength(direction)),
            HexLayout.ToPoint(second));
    }

    [Fact]
    public void AnUnfinishedRecordingIsRefused() =>
        Assert.Throws<ArgumentException>(() => new BattlePlayback(Fought.Events.Where(e => e is not BattleEnded).ToList()));
}
