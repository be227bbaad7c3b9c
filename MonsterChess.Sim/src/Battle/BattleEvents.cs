/*
 * Sealed event records for potions, healing, buffs and status effects; each passes its Tick to the
 * BattleEvent base and compares by value.
 */
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Battle;

/// <summary>
/// Only this event carries a Hex position besides the unit id.
/// </summary>
public sealed record PotionUsed(int Tick, int UnitId, Hex At, int Amount, int RemainingHp) : BattleEvent(Tick);

public sealed record UnitHealed(int Tick, int UnitId, int Amount, int RemainingHp) : BattleEvent(Tick);
public sealed record UnitBuffed(int Tick, int UnitId, BuffStat Stat, int TotalPercent) : BattleEvent(Tick);

/// <summary>
/// Only StatusApplied carries a Ticks duration.
/// </summary>
public sealed record StatusApplied(int Tick, int UnitId, StatusCondition Condition, int Ticks) : BattleEvent(Tick);
public sealed record StatusResisted(int Tick, int UnitId, StatusCondition Condition) : BattleEvent(Tick);
public sealed record StatusEnded(int Tick, int UnitId, StatusCondition Condition) : BattleEvent(Tick);
/// <summary>
/// Names no condition, unlike the records above it.
/// </summary>
public sealed record StatusCleared(int Tick, int UnitId) : BattleEvent(Tick);
