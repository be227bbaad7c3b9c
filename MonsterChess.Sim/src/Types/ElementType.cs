/*
 * Element types as an enum whose implicit values run upward in declaration order.
 */
namespace MonsterChess.Sim.Types;

/// <summary>
/// The eighteen element/type entries.
/// </summary>
public enum ElementType
{
    /// <summary>
    /// Normal is zero, so an unset ElementType reads as Normal.
    /// </summary>
    Normal,
    Fire,
    Water,
    Electric,
    Grass,
    Ice,
    Fighting,
    Poison,
    Ground,
    Flying,
    Psychic,
    Bug,
    Rock,
    Ghost,
    Dragon,
    Steel,
    Dark,
    Fairy,
}
