/*
 * Declares immutable battle event records for status damage, skipped turns, blindness and
 * empowerment starting and ending, missed spells and a typed strike, each passing its Tick to the
 * BattleEvent base.
 */
namespace MonsterChess.Sim.Battle;

using MonsterChess.Sim.Units;
using MonsterChess.Sim.Types;

public sealed record StatusHurt(int Tick, int UnitId, StatusCondition Condition) : BattleEvent(Tick);
public sealed record TurnSkipped(int Tick, int UnitId) : BattleEvent(Tick);
public sealed record UnitBlinded(int Tick, int UnitId, int Chance) : BattleEvent(Tick);
public sealed record SpellMissed(int Tick, int CasterId, int TargetId, string SpellId) : BattleEvent(Tick);
public sealed record BlindEnded(int Tick, int UnitId) : BattleEvent(Tick);
/// <summary>
/// Type is nullable, so an empowerment event can carry no element.
/// </summary>
public sealed record UnitEmpowered(int Tick, int UnitId, int Percent, ElementType? Type) : BattleEvent(Tick);
public sealed record EmpowerEnded(int Tick, int UnitId) : BattleEvent(Tick);
public sealed record MewtwoStrike(int Tick, int TargetId, ElementType Type, int Power) : BattleEvent(Tick);
