using System.Collections.Generic;

namespace MonsterChess.Meta.Run {
  /// <summary>The shape the map generator lays out: how wide each floor is, and where the elites begin.</summary>
  /// <remarks>
  /// Sliders hold 1-4 nodes and return no more paths than they had to start with, so a floor is never wider than the one
  /// above it doubled. A shape that broke either rule would strand nodes on floors no edge reaches.
  /// <para><see cref="Standard"/> is the 1-2-3-4-3-2 opening before the boss, elites from the 3rd floor on, and a 45/15
  /// wild/elite weight. It remains the default for code that owns no shape.</para>
  /// </remarks>
  public sealed record MapShape(IReadOnlyList<int> FloorWidths, int FirstEliteFloor, int WildWeight, int EliteWeight) {
    /// <summary>A floor holds from 1 to this many nodes; a slider carries at most four paths.</summary>
    public static int MaxFloorWidth => 4;

    /// <summary>The map the campaign has always shipped.</summary>
    public static MapShape Standard { get; } = new(new[] { 1, 2, 3, 4, 3, 2 }, FirstEliteFloor: 3, WildWeight: 45, EliteWeight: 15);

    /// <summary>How many ordinary floors precede the boss.</summary>
    public int OrdinaryFloors => FloorWidths.Count;

    /// <summary>The floor the boss occupies.</summary>
    public int BossFloor => OrdinaryFloors + 1;

    /// <summary>
    /// Throws ArgumentException on the first rule a shape breaks, so a caller can reject a layout
    /// before the generator lays it out. Floors are reported 1-based.
    /// </summary>
    internal void Check() {
      // With no ordinary floors there would be nothing before the boss, and BossFloor would be 1.
      if (FloorWidths.Count == 0) throw new System.ArgumentException("A map needs at least one ordinary floor.");
      for (var i = 0; i < FloorWidths.Count; i++) {
        // Each floor holds 1 to MaxFloorWidth nodes; a floor of 0 would leave no node to carry
        // paths on to the next floor.
        if (FloorWidths[i] < 1 || FloorWidths[i] > MaxFloorWidth)
          throw new System.ArgumentException($"Floor {i + 1} is {FloorWidths[i]} wide; a floor holds 1 to {MaxFloorWidth} nodes.");
        // Each floor may at most double the one above it, so 2 after 1 passes but 3 after 1 fails.
        // The first floor has nothing above it to check against.
        if (i > 0 && FloorWidths[i] > 2 * FloorWidths[i - 1])
          throw new System.ArgumentException($"Floor {i + 1} has {FloorWidths[i]} nodes, but floor {i}'s {FloorWidths[i - 1]} " +
                                             $"can lead to at most {2 * FloorWidths[i - 1]}.");
      }
    }
  }
}
