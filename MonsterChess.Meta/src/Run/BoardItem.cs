using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

/// <summary>A drop lying on the board: At is the square it lies on and Tick the sim tick
/// it fell. Abstract: every drop names its own kind.</summary>
public abstract record BoardItem(Hex At, int Tick);

/// <summary>A Stone drop carrying an element <see cref="Type"/>.</summary>
public sealed record StoneItem(Hex At, int Tick, ElementType Type) : BoardItem(At, Tick);
