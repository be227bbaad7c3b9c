namespace MonsterChess.Meta;

/// <summary>Where a monster currently stands: a board cell or a bench slot.</summary>
public abstract record Location;

/// <summary>
/// Cell equality decides whether two board locations are equal.
/// </summary>
public sealed record BoardLocation(Cell Cell) : Location;

public sealed record BenchLocation(int Slot) : Location;
