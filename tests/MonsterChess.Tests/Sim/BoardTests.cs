/*
 * Checks the hex board's coordinate conversion, how a unit picks its target, how paths and free
 * cells are found, and which cells a walking move can reach in a straight line. Every position is
 * written as column and row and turned into a hex through At. The units share one stat block, and
 * only their species differs.
 */
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Sim;

public class BoardTests
{
    private static Hex At(int column, int row) => BoardGeometry.FromOffset(column, row);

    /// <summary>
    /// Every unit gets the same stats and basic move; only the species changes, and the
    /// hunted-target cases match on it.
    /// </summary>
    private static Unit Unit(int id, Team team, int column, int row, string species = "x") =>
        new(id, team, new UnitSpec(species, ElementType.Normal, null, new UnitStats(50, 10, 10, 10, 10, 10, 10, 20, 10, 1),
            new MoveSpec("Tackle", ElementType.Normal, 40)), At(column, row));

    [Fact]
    public void OffsetRoundTrips()
    {
        // Each hex must survive the trip to column and row and back unchanged.
        foreach (var hex in BoardGeometry.AllHexes)
        {
            var (col, row) = BoardGeometry.ToOffset(hex);
            Assert.Equal(hex, BoardGeometry.FromOffset(col, row));
        }
    }

    [Fact]
    public void TargetsAreTheNearestReachableFoeOrTheHuntedOne()
    {
        var self = Unit(0, Team.A, 0, 0);
        var walledIn = Unit(1, Team.B, 3, 3);
        var far = Unit(2, Team.B, 6, 0);
        var prey = Unit(3, Team.B, 6, 7, "prey");
        List<Unit> units = [self, walledIn, far, prey, Unit(4, Team.A, 1, 0)];
        var occupancy = new bool[BoardGeometry.HexCount];
        // Marks all six neighbours of walledIn as held, so it cannot be reached when this
        // occupancy is passed in.
        for (var i = 0; i < 6; i++) occupancy[BoardGeometry.IndexOf(walledIn.Position.Neighbor(i))] = true;

        // With no occupancy given, walledIn is the nearest foe. Unit 4 is on self's team, so it is
        // not picked.
        Assert.Same(walledIn, Targeting.FindTarget(self, units));
        Assert.Same(far, Targeting.FindTarget(self, units, occupancy));
        Assert.Same(far, Targeting.FindTarget(self, units, except: walledIn));
        // The hunted species is picked over nearer foes.
        Assert.Same(prey, Targeting.FindTarget(self, units, hunted: "prey"));
        // A hunter takes its prey first; stuck for 30 ticks, it turns to the nearest other foe.
        var hunter = new Unit(0, Team.A, self.Spec with { Hunts = "prey" }, self.Position);
        Assert.Same(prey, Targeting.Acquire(hunter, units, occupancy));
        hunter.StuckTicks = 29;
        Assert.Same(prey, Targeting.Acquire(hunter, units, occupancy));
        hunter.StuckTicks = 30;
        Assert.Same(far, Targeting.Acquire(hunter, units, occupancy));
        // When Acquire gives up on the prey, it also resets the stuck counter.
        Assert.Equal(0, hunter.StuckTicks);
    }

    [Fact]
    public void PathsGoAroundHeldCellsUpToAHeldGoal()
    {
        var blocked = new bool[BoardGeometry.HexCount];
        blocked[BoardGeometry.IndexOf(At(1, 0))] = true;

        // With (1,0) held, the first step toward (2,0) goes around it through (0,1).
        Assert.Equal(At(0, 1), Pathfinder.NextStep(At(0, 0), At(2, 0), blocked));
        // A held goal can still be stepped onto, and a start that is already the goal has no next
        // step.
        Assert.Equal(At(1, 0), Pathfinder.NextStep(At(0, 0), At(1, 0), blocked));
        Assert.Null(Pathfinder.NextStep(At(0, 0), At(0, 0), blocked));
        Assert.Equal(At(0, 2), Pathfinder.NearestFree(At(0, 0), blocked, hex => hex.R == 2));
        // With (0,1) also held, (0,0) is sealed in its corner. No step leaves it, and NearestFree
        // finds nothing even though (0,0) itself is free, so the start cell is never counted.
        blocked[BoardGeometry.IndexOf(At(0, 1))] = true;
        Assert.Null(Pathfinder.NextStep(At(0, 0), At(2, 0), blocked));
        Assert.Null(Pathfinder.NearestFree(At(0, 0), blocked, _ => true));
    }

    /// <summary>
    /// Same-row targets walk Right or Left. (3,0) to (3,4) walks Up and (3,1) to (3,0) walks Down,
    /// but (3,0) to (3,6) and the off-line (5,1) have no walk direction.
    /// </summary>
    [Theory]
    [InlineData(3, 0, 5, 0, WalkDirection.Right)]
    [InlineData(3, 0, 0, 0, WalkDirection.Left)]
    [InlineData(3, 0, 3, 4, WalkDirection.Up)]
    [InlineData(3, 1, 3, 0, WalkDirection.Down)]
    [InlineData(3, 0, 3, 6, null)]
    [InlineData(3, 0, 5, 1, null)]
    public void WalksRunAlongRowsOrZigzagUpAndDown(int fromColumn, int fromRow, int toColumn, int toRow,
        WalkDirection? expected) =>
        Assert.Equal(expected, WalkPath.DirectionTo(At(fromColumn, fromRow), At(toColumn, toRow)));
}
