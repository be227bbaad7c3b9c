using System;
using MonsterChess.Sim.Types;

namespace MonsterChess.Sim.Units;

/// <summary>
/// Wire-level status conditions (PROTOCOL_DESIGN.md §5.3) — the condition id byte every frame
/// carrying one uses, Burn = 1 … Confusion = 5, Slow = 6 — plus the rules that don't depend on a
/// live battle.
/// </summary>
/// <remarks>
/// Burn – Fire, Poison – Poison, Paralysis – Electric are ownership (COMBAT_RULES.md §11 Typing): a unit
/// of that element is immune to the condition. A <see cref="Unit"/>'s <c>Status</c> cast to its underlying
/// byte is what frames report for the condition.
/// </remarks>
public enum StatusCondition : byte
{
    /// <summary>
    /// Zero is the no-condition value CanTakeStatus rejects and Duration throws on; frames report
    /// the byte as is, so each value stays fixed.
    /// </summary>
    None = 0,
    Burn = 1,
    Poison = 2,
    Paralysis = 3,
    Sleep = 4,
    /// <summary>
    /// The underlying bytes are the condition ids frames carry, so renumbering or reordering any
    /// member changes what a snapshot reports.
    /// </summary>
    Confusion = 5,
    /// <summary>Stretches the target's attack and move intervals by 30% while it lasts.</summary>
    Slow = 6,
}

/// <summary>Status durations and the immunity-by-ownership check (COMBAT_RULES.md §11 Status conditions).</summary>
public static class StatusConditions
{
    /// <summary>
    /// Ticks a condition lasts (cfg.md §9.2b): Burn and Poison 180, Paralysis 150, Sleep 90,
    /// Confusion 120, Slow 90.
    /// </summary>
    /// <remarks>
    /// Blind has no duration: it persists until <see cref="Unit.Cleanse"/> (COMBAT_RULES.md §11).
    /// </remarks>
    public static int Duration(StatusCondition condition) => condition switch
    {
        StatusCondition.Burn => SimConstants.BurnTicks,
        StatusCondition.Poison => SimConstants.PoisonTicks,
        StatusCondition.Paralysis => SimConstants.ParalysisTicks,
        StatusCondition.Sleep => SimConstants.SleepTicks,
        StatusCondition.Confusion => SimConstants.ConfusionTicks,
        StatusCondition.Slow => SimConstants.SlowTicks,
        _ => throw new ArgumentOutOfRangeException(nameof(condition), condition, "Unhandled condition; add a case here."),
    };

    /// <summary>
    /// Whether a unit's ownership makes it immune — simply not having the effect, not "healing"
    /// it (COMBAT_RULES.md §11): a Fire unit shrugs off burn, Poison off poison, Electric off
    /// paralysis. The other conditions have no immunity.
    /// </summary>
    /// <remarks>
    /// Dual ownership composes additively — effective types are the distinct union of both
    /// slots (COMBAT_RULES.md §11 Typing), which for implemented types is an OR.
    /// </remarks>
    public static bool IsImmune(UnitSpec spec, StatusCondition condition) => condition switch
    {
        StatusCondition.Burn => spec.HasType(ElementType.Fire),
        StatusCondition.Poison => spec.HasType(ElementType.Poison),
        StatusCondition.Paralysis => spec.HasType(ElementType.Electric),
        _ => false,
    };
}
