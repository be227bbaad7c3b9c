using MonsterChess.Sim.Units;

namespace MonsterChess.Game;

/// <summary>What a unit's bar shows: its team, HP and ward, and its energy meter with the cast cut.</summary>
public readonly record struct BarValues(Team Team, int Hp, int MaxHp, int Shield, int Energy, int EnergyMax, int CastCut)
{
    /// <summary>The meter has reached the point where the unit may cast: its maximum less the cast cut.</summary>
    public bool Ready => EnergyMax > 0 && Energy >= EnergyMax - CastCut;
}
