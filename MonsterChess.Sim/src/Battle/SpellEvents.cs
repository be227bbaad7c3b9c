using MonsterChess.Sim.Core;

namespace MonsterChess.Sim.Battle;

/// <summary>A multi-tick spell began channelling.</summary>
public sealed record SpellCharging(int Tick, int CasterId, string SpellId, int Ticks)
    : BattleEvent(Tick);

/// <summary>A multi-hit spell struck again mid-cast.</summary>
public sealed record SpellRepeated(int Tick, int CasterId, string SpellId, int Hit)
    : BattleEvent(Tick);

/// <summary>A spell's projectile was launched in a direction.</summary>
public sealed record ProjectileLaunched(int Tick, int CasterId, string SpellId,
    Hex From, WalkDirection Direction, int Steps) : BattleEvent(Tick);

/// <summary>The projectile reached the end of its path and resolved.</summary>
public sealed record ProjectileStruck(int Tick, int CasterId, string SpellId) : BattleEvent(Tick);
