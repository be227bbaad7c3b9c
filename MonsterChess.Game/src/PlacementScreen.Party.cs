using MonsterChess.Meta;

namespace MonsterChess.Game;

public partial class PlacementScreen
{
    /// <summary>The party whose board the screen arranges.</summary>
    private Party party = null!;
}
