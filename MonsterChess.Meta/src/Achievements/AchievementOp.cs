/*
 * Declares a two-member enum whose explicit numbers, Add 0 and Best 1, stay fixed if members are
 * reordered.
 */
using MonsterChess.Content;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Achievements;

public enum AchievementOp { Add = 0, Best = 1 }
