using MonsterChess.Content;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Run;

/// <summary>How a battle ended for the player.</summary>
public enum BattleOutcome { Win = 0, Draw = 1, Loss = 2 }

/// <summary>The prizes a craft can yield.</summary>
public enum CraftPrize { UltraBalls = 0, Vitamins = 1, PremierBalls = 2 }

/// <summary>The size grade of a giant monster.</summary>
public enum GiantSize { None = 0, Big = 1, Huge = 2 }

/// <summary>The three stoneware prizes.</summary>
public enum StoneWare { GreatBall = 0, UltraBall = 1, RareCandy = 2 }
