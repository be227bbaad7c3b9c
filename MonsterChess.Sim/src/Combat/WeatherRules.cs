using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

using static System.Math;

/// <summary>
/// Battle weather and what it does (GDD §§17.5-17.7). Weather strengthens or weakens a
/// move and chips <em>anyone</em> it catches out of the element it suits.
/// </summary>
public static class WeatherRules
{
    /// <summary>
    /// Fractions stay integer so results are exact and repeat across machines: a boosted 50 becomes
    /// 50 * 6 / 5 = 60, a cut one 50 * 4 / 5 = 40.
    /// </summary>
    private static readonly (int, int) None = (1, 1),
        Boost = (SimConstants.WeatherBoostNumerator, SimConstants.WeatherDenominator),
        Cut = (SimConstants.WeatherCutNumerator, SimConstants.WeatherDenominator);

    /// <summary>
    /// Weather's fraction of a move (§17.5): the numerator/denominator this move is
    /// multiplied by before the usual flooring.
    /// </summary>
    public static (int Numerator, int Denominator) Factor(
        Weather weather, ElementType moveType, UnitSpec defender, bool special) =>
        weather switch
        {
            Weather.Rain when moveType == ElementType.Water => Boost,
            Weather.Rain when moveType == ElementType.Fire => Cut,
            Weather.Sun when moveType == ElementType.Fire => Boost,
            Weather.Sun when moveType == ElementType.Water => Cut,
            Weather.Sandstorm when special && defender.HasType(ElementType.Rock) => Cut,
            Weather.Snow when !special && defender.HasType(ElementType.Ice) => Cut,
            _ => None,
        };

    /// <summary>Whether <paramref name="unit"/> takes <see cref="Chip"/> from the weather (§17.6).</summary>
    public static bool Chips(Weather weather, UnitSpec unit) => weather switch
    {
        Weather.Sandstorm => !unit.HasType(ElementType.Rock)
                             && !unit.HasType(ElementType.Ground)
                             && !unit.HasType(ElementType.Steel),
        Weather.Snow => !unit.HasType(ElementType.Ice),
        _ => false,
    };

    /// <summary>The chip amount (§17.6): 0.5% of max_hp, at least 1.</summary>
    public static int Chip(UnitSpec unit) => Max(1, unit.Stats.MaxHp * SimConstants.WeatherChipPerMille / 1000);
}
