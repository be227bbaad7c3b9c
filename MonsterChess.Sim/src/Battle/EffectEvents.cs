namespace MonsterChess.Sim.Battle;

/// <summary>Unit became stunned for duration.</summary>
public sealed record UnitStunned(int Tick, int UnitId, int Ticks) : BattleEvent(Tick);

/// <summary>Stun on the unit has ended.</summary>
public sealed record StunEnded(int Tick, int UnitId) : BattleEvent(Tick);

/// <summary>Unit became immune for duration.</summary>
public sealed record UnitImmune(int Tick, int UnitId, int Ticks) : BattleEvent(Tick);

/// <summary>Immunity on the unit has ended.</summary>
public sealed record ImmunityEnded(int Tick, int UnitId) : BattleEvent(Tick);

/// <summary>Damage-over-time applied: element + number of pulses.</summary>
public sealed record DotApplied(
    int Tick,
    int UnitId,
    MonsterChess.Sim.Types.ElementType Type,
    int Pulses) : BattleEvent(Tick);

/// <summary>A single DoT pulse hit the unit this tick.</summary>
public sealed record DotPulsed(int Tick, int UnitId) : BattleEvent(Tick);

/// <summary>DoT has finished all its pulses.</summary>
public sealed record DotEnded(int Tick, int UnitId) : BattleEvent(Tick);

/// <summary>Weather pulse hit this unit this tick.</summary>
public sealed record WeatherPulsed(int Tick, int UnitId) : BattleEvent(Tick);

/// <summary>Shield amount on the unit changed.</summary>
public sealed record ShieldChanged(int Tick, int UnitId, int Points) : BattleEvent(Tick);
