/*
 * Bundles a unit's attack, hit, cast and faint state, with each age nullable.
 */
namespace MonsterChess.Playback;

/// <summary>What a unit is currently doing.</summary>
public sealed record UnitMotion(double? AttackAge, BoardPoint AttackHeading, bool AttackMelee,
    double? HitAge, BoardPoint HitFrom, double? CastAge, double CastStrength, double? FaintAge)
{
    /// <summary>
    /// All ages null, default headings and zero cast strength.
    /// </summary>
    public static readonly UnitMotion None = new(null, default, false, null, default, null, 0, null);
}
