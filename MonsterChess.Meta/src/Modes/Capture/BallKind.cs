using MonsterChess.Content;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Modes.Capture;

/// <summary>The kind of ball a capture attempt uses.</summary>
public enum BallKind { Poke = 0, Great = 1, Ultra = 2, Premier = 3 }
