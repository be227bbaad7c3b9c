using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Battle;

/// <summary>
/// Something that happened in a battle, stamped with the tick it happened on (GDD §16.8).
/// </summary>
public abstract record BattleEvent(int Tick);

/// <summary>
/// Carries max HP and energy cap so a replay can rebuild each unit from its spawn event alone.
/// </summary>
public sealed record UnitSpawned(
    int Tick,
    int UnitId,
    Team Team,
    string SpeciesId,
    Hex At,
    int MaxHp,
    int EnergyMax) : BattleEvent(Tick);

public sealed record UnitMoved(int Tick, int UnitId, Hex From, Hex To) : BattleEvent(Tick);

/// <summary>
/// Records the move by name rather than an object so the log stays plain data.
/// </summary>
public sealed record UnitAttacked(int Tick, int AttackerId, int TargetId, string MoveName)
    : BattleEvent(Tick);
