using MonsterChess.Sim.Core;
using Xunit;

namespace MonsterChess.Tests.Sim;

public class BoardTests
{
    [Fact]
    public void OffsetRoundTrips()
    {
        foreach (var hex in BoardGeometry.AllHexes)
        {
            var (col, row) = BoardGeometry.ToOffset(hex);
            Assert.Equal(hex, BoardGeometry.FromOffset(col, row));
        }
    }
}
