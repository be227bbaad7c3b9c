using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Types;

namespace MonsterChess.Sim.Units;

/// <summary>The numbers that let a unit hit, endure, charge and act.</summary>
public readonly record struct UnitStats(
    int MaxHp,
    int Attack,
    int Defense,
    int SpecialAttack,
    int SpecialDefense,
    int EnergyMax,
    int EnergyPerAttack,
    int AttackInterval,
    int MoveInterval,
    int Range);

/// <summary>A species of unit. Everything combat-relevant hangs off this — there is no separate unit-instance type.</summary>
public sealed record UnitSpec(
    string SpeciesId,
    ElementType Type1,
    ElementType? Type2,
    UnitStats Stats,
    MoveSpec BasicAttack,
    IReadOnlyList<IBehaviour>? Moves = null,
    IReadOnlyList<TriggeredBehaviour>? Triggered = null,
    UnitSpec? TransformInto = null,
    string? Hunts = null,
    int Level = 1)
{
    /// <summary>
    /// A dual-typed unit matches on either slot; a null Type2 never equals a type, so single-typed
    /// units match only Type1.
    /// </summary>
    public bool HasType(ElementType type) => Type1 == type || Type2 == type;
}
