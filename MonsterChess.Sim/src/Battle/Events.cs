using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Battle;

/// <summary>Damage applied to a unit. Amount is 0 when the hit was fully absorbed.</summary>
public sealed record DamageDealt(int Tick, int TargetId, int Amount, int EffectivenessSixteenths,
    int RemainingHp, int SourceId = -1, bool Special = false, int Removed = 0) : BattleEvent(Tick);

public sealed record UnitDied(int Tick, int UnitId) : BattleEvent(Tick);
public sealed record BattleEnded(int Tick, Team Winner) : BattleEvent(Tick);
public sealed record SpellCast(int Tick, int CasterId, string SpellId) : BattleEvent(Tick);

public sealed record SpellTargets(int Tick, int CasterId, IReadOnlyList<int> UnitIds)
    : BattleEvent(Tick)
{
    /// <summary>
    /// Compares UnitIds element by element, since the default record equality would compare list
    /// references. Order counts, so the same ids in another order are not equal.
    /// </summary>
    public bool Equals(SpellTargets? other)
    {
        if (other is null || Tick != other.Tick || CasterId != other.CasterId) return false;
        if (UnitIds.Count != other.UnitIds.Count) return false;
        for (int i = 0; i < UnitIds.Count; i++)
        {
            if (UnitIds[i] != other.UnitIds[i]) return false;
        }
        return true;
    }

    /// <summary>
    /// Hashes the count instead of the ids, which stays consistent with Equals because equal events
    /// always have equal counts.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Tick, CasterId, UnitIds.Count);
}

/// <summary>A unit switched species in place (same id, position and charge).</summary>
public sealed record UnitTransformed(int Tick, int UnitId, string SpeciesId, int MaxHp, int EnergyMax)
    : BattleEvent(Tick);

/// <summary>A unit grew a stage. Max HP increased; current HP is what the client should show.</summary>
public sealed record UnitGrew(int Tick, int UnitId, int MaxHp, int Hp) : BattleEvent(Tick);
