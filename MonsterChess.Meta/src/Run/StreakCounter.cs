using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

/// <summary>
/// A streak: the chance, in percent, that it applies, and the element type it favours.
/// </summary>
public sealed record StreakCounter(int ChancePercent, ElementType Top);

/// <summary>
/// Multiplier = Numerator/Denominator. Applying it to a non-zero value never yields less than 1
/// and never more than int.MaxValue: the result is clamped, never wrapped, and the product is
/// taken in Int128 so it cannot overflow.
/// </summary>
public readonly record struct Ratio(long Numerator, long Denominator)
{
    public static Ratio One { get; } = new(1, 1);

    public int Of(int value)
    {
        // Zero stays zero; any other value maps to at least 1, even when the ratio would scale it
        // toward zero.
        if (value == 0) return 0;
        // The division truncates toward zero: a value of 7 with a ratio of 3/2 gives 10.
        Int128 product = (Int128)value * Numerator / Denominator;
        // Clamping happens after the Int128 division, so large products saturate at int.MaxValue,
        // and negative results become 1.
        return (int)Int128.Clamp(product, 1, int.MaxValue);
    }
}

/// <summary>
/// Per-stat multipliers for a unit: its five combat stats and its two intervals.
/// </summary>
public sealed record MatchFactors(
    Ratio MaxHp, Ratio Attack, Ratio Defense, Ratio SpecialAttack, Ratio SpecialDefense,
    Ratio AttackInterval, Ratio MoveInterval)
{
    /// <summary>
    /// Every ratio here is 1/1, so applying Identity leaves each non-zero stat unchanged.
    /// </summary>
    public static MatchFactors Identity { get; } = new(
        Ratio.One, Ratio.One, Ratio.One, Ratio.One, Ratio.One, Ratio.One, Ratio.One);
}
