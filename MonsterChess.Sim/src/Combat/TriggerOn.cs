namespace MonsterChess.Sim.Combat;

/// <summary>
/// An ability's trigger point: when attacks land or when casts are made.
/// </summary>
public enum TriggerOn
{
    /// <summary>
    /// Values are ordinal; reordering changes any stored trigger.
    /// </summary>
    AttacksLanded,
    CastsMade,
}
