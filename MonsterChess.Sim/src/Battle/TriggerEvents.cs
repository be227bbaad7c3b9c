namespace MonsterChess.Sim.Battle;

/// <summary>A unit's trigger fired its effect.</summary>
public sealed record TriggerFired(int Tick, int UnitId, string EffectId) : BattleEvent(Tick);

/// <summary>A unit's Energy changed.</summary>
public sealed record EnergyChanged(int Tick, int UnitId, int Energy) : BattleEvent(Tick);

/// <summary>A unit's cast cut changed.</summary>
public sealed record CastCutChanged(int Tick, int UnitId, int Cut) : BattleEvent(Tick);
