using MonsterChess.Playback;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Playback;

public class HudRulesTests
{
    [Theory]
    [InlineData(50, 20, 100, 0.5, 0.5, 0.7)]  // the ward follows the health
    [InlineData(80, 50, 100, 0.8, 0.5, 1.0)]  // together they overflow: the ward hangs off the far end
    [InlineData(150, 0, 100, 1.0, 1.0, 1.0)]  // overflow clamps
    [InlineData(10, 5, 0, 0.0, 0.0, 0.0)]     // a zero maximum draws empty
    public void BarFillPlacesHealthAndWard(int hp, int shield, int max, double fill, double start, double end)
    {
        var bar = BarMath.Fill(hp, shield, max);
        Assert.Equal(fill, bar.Hp, 9);
        Assert.Equal(start, bar.ShieldStart, 9);
        Assert.Equal(end, bar.ShieldEnd, 9);
    }

    /// <summary>A window too short for the margins still gets a pass, along the top lane.</summary>
    [Fact]
    public void SkyVisitInAShortWindowFliesTheTopLane()
    {
        var visit = SkyVisit.At(144, 7, 0, 0, 800, 200);
        Assert.Equal((40f, 40f), (visit.From.Y, visit.To.Y));
    }

    /// <summary>Scenery that leaves only single clear cells on the route keeps the whole loop for the runners.</summary>
    [Fact]
    public void ChaseRouteWithNoClearStretchKeepsTheLoop()
    {
        // Every grid row is covered, save the four cells under the loop's corners.
        var scenery = new List<ChaseRoute.Box>();
        for (var y = 0; y <= 100; y += 2)
        {
            double[] edges = y is 30 or 70 ? [-10, 30, 70, 110] : [-10, 110];
            for (var i = 0; i + 1 < edges.Length; i++) scenery.Add(new(edges[i], y - 1, edges[i + 1], y + 1));
        }
        var feet = new ChaseRoute.Box(0, 0, 0, 0);
        var route = ChaseRoute.Around(new(40, 40, 60, 60), scenery, new(0, 0, 100, 100), 10, feet, feet);
        Assert.Equal((new BoardPoint(35, 30), new BoardPoint(1, 0)), route.Runner(0, 1, 5));
        Assert.True(route.Closed);
    }

    [Fact]
    public void DamageTrailHoldsThenDrainsToTheFillAndSnapsOnAHeal()
    {
        var trail = new DamageTrail();
        trail.Advance(1.0, 0);
        trail.Advance(0.3, 0.1);           // a cut: the chip stays where the fill was
        Assert.Equal(1.0, trail.Fraction, 9);
        trail.Advance(0.3, 0.3);           // still inside the 0.35 s pause
        Assert.Equal(1.0, trail.Fraction, 9);
        trail.Advance(0.3, 0.1);           // pause over: drains 0.6 a second
        Assert.Equal(0.94, trail.Fraction, 9);
        trail.Advance(0.3, 5);             // never below the fill
        Assert.Equal(0.3, trail.Fraction, 9);

        trail.Advance(1.0, 0);
        trail.Advance(0.2, 0.1);
        trail.Advance(0.4, 0.1);           // a heal mid-pause clears the chip even below the trail
        Assert.Equal(0.4, trail.Fraction, 9);
    }

    [Fact]
    public void TimeoutStandingPoolsEachTeamsHealthAndCountsDownToTheCap()
    {
        var standing = TimeoutStanding.Of([Frame(Team.A, 30, 60), Frame(Team.A, 0, 40), Frame(Team.B, 50, 50)]);
        Assert.Equal((300, 1000), (standing.PermilleA, standing.PermilleB));
        Assert.Equal(300.0 / 1300, standing.ShareA, 9);
        Assert.Equal(0.5, new TimeoutStanding(0, 0).ShareA);

        Assert.Equal(90, TimeoutStanding.SecondsLeft(0));
        Assert.Equal(1, TimeoutStanding.SecondsLeft(2699.5));
        Assert.Equal(0, TimeoutStanding.SecondsLeft(2700));
        Assert.Equal(0, TimeoutStanding.SecondsLeft(4000));
    }

    [Theory]
    [InlineData(23, 12, new[] { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 1 })]
    [InlineData(5, 12, new[] { 1, 1, 1, 1, 1 })]
    [InlineData(7, 3, new[] { 3, 2, 2 })]
    [InlineData(0, 12, new int[0])]
    [InlineData(9, 0, new int[0])]
    public void CoinSplitDealsGoldEvenlyOverAtMostMaxCoins(int gold, int maxCoins, int[] coins) =>
        Assert.Equal(coins, CoinShares.Split(gold, maxCoins));

    [Theory]
    [InlineData("the quick brown fox", 10, "the quick\nbrown fox")]
    [InlineData("ab\ncd ef gh", 5, "ab\ncd ef\ngh")]          // existing breaks stay
    [InlineData("a verylongword b", 5, "a\nverylongword\nb")] // an overlong word goes on its own line
    [InlineData("a  b", 10, "a  b")]                          // a fitting line keeps its spaces
    public void TextWrapBreaksGreedilyByMeasuredWidth(string text, float max, string wrapped) =>
        Assert.Equal(wrapped, TextWrap.Wrap(text, s => s.Length, max));

    [Theory]
    [InlineData(false, "", false)]
    [InlineData(true, "", true)]
    [InlineData(false, "--touch-ui", true)]
    [InlineData(false, "--touch", false)]
    public void TouchTargetsAreWantedOnMobileOrByFlag(bool mobile, string arg, bool wanted) =>
        Assert.Equal(wanted, TouchTargets.Wanted(mobile, arg.Length == 0 ? [] : [arg]));

    [Theory]
    [InlineData(70, 25, true)]   // on the rim
    [InlineData(71, 25, false)]
    public void TouchCircleCountsItsRim(float x, float y, bool inside) =>
        Assert.Equal(inside, TouchTargets.InCircle(100, 50, 40, x, y));

    [Theory]
    [InlineData(0, 31, true)]    // the slot's own width, and the larger side in height
    [InlineData(-1, 10, false)]
    [InlineData(50, 32.5f, false)]
    public void TouchSquareSpansTheLargerOfSlotAndSide(float x, float y, bool inside) =>
        Assert.Equal(inside, TouchTargets.InSquare(100, 20, 44, x, y));

    private static UnitFrame Frame(Team team, int hp, int max) =>
        new(0, team, "x", default, hp, max, 0, 0, 1, default, 0, 0, 0, false, null, BuffFlags.None, UnitMotion.None);
}
