namespace MonsterChess.Sim.Battle;

/// <summary>
/// A unit's health as an integer share of its maximum in permille,
/// truncated by integer division. A zero maximum yields zero.
/// </summary>
public static class HealthShare
{
    /// <summary>
    /// Truncates toward zero, so 2 of 3 HP gives 666, not 667; negative current gives a negative
    /// share.
    /// </summary>
    public static int Permille(long current, long maximum) =>
        maximum == 0 ? 0 : (int)((current * 1000) / maximum);
}
