/*
 * Gives each element type a fixed colour, written as a six-digit hex string and parsed by Godot's
 * Color string constructor.
 */
using Godot;
using MonsterChess.Sim.Types;

namespace MonsterChess.Game;

/// <summary>The colour of each element.</summary>
public static class TypePalette
{
    /// <summary>
    /// Only the eighteen named members have colours. Any other value, such as an integer cast to
    /// ElementType, throws ArgumentOutOfRangeException instead of returning a default colour, so a
    /// newly added element needs its own arm here.
    /// </summary>
    public static Color For(ElementType type) => new(type switch
    {
        ElementType.Normal => "a8a878",
        ElementType.Fire => "f08030",
        ElementType.Water => "6890f0",
        ElementType.Electric => "f8d030",
        ElementType.Grass => "78c850",
        ElementType.Ice => "98d8d8",
        ElementType.Fighting => "c03028",
        ElementType.Poison => "a040a0",
        ElementType.Ground => "e0c068",
        ElementType.Flying => "a890f0",
        ElementType.Psychic => "f85888",
        ElementType.Bug => "a8b820",
        ElementType.Rock => "b8a038",
        ElementType.Ghost => "705898",
        ElementType.Dragon => "7038f8",
        ElementType.Steel => "b8b8d0",
        ElementType.Dark => "705848",
        ElementType.Fairy => "ee99ac",
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
    });
}
