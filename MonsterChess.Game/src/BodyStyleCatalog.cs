using MonsterChess.Content;
using MonsterChess.Playback;
using MonsterChess.Sim.Types;

namespace MonsterChess.Game;

/// <summary>How each species' body moves, read from its typing and build.</summary>
public static class BodyStyleCatalog
{
    /// <summary>Above this base HP a body moves with weight.</summary>
    private const int HeavyHp = 120;

    /// <summary>
    /// Fliers and ghosts float; rock, ground and steel, and the bulkiest bodies, move heavily; psychic, grass, water
    /// and fairy bodies sway; the rest hop.
    /// </summary>
    public static BodyStyle For(Species species)
    {
        bool Is(params ElementType[] types) => types.Contains(species.Type1) || species.Type2 is { } t && types.Contains(t);
        if (Is(ElementType.Flying, ElementType.Ghost)) return BodyStyle.Floater;
        if (Is(ElementType.Rock, ElementType.Ground, ElementType.Steel) || species.Hp > HeavyHp) return BodyStyle.Heavy;
        if (Is(ElementType.Psychic, ElementType.Grass, ElementType.Water, ElementType.Fairy)) return BodyStyle.Swayer;
        return BodyStyle.Hopper;
    }
}
