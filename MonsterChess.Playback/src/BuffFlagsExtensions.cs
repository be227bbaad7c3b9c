/*
 * Tests whether any of the three stat-lowering buff flags is set.
 */
using MonsterChess.Sim;

namespace MonsterChess.Playback;

public static class BuffFlagsExtensions
{
    public static bool HasLowered(this BuffFlags flags)
        => (flags & (BuffFlags.AttackDown | BuffFlags.DefenseDown | BuffFlags.AttackSpeedDown)) != 0;
}
