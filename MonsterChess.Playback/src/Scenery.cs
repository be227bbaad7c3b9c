/*
 * Immutable records of per-hex ground marks and kicks, each with a start tick, bundled with two
 * flare values into one scenery.
 */
namespace MonsterChess.Playback;

using MonsterChess.Sim.Core;

public sealed record GroundMark(Hex Hex, string SpellId, int StartTick, int Order);

public sealed record Kick(Hex Hex, KickKind Kind, int StartTick, double Ticks);

public sealed record Scenery(
    IReadOnlyList<GroundMark> Marks,
    IReadOnlyList<Kick> Kicks,
    double FlareA,
    double FlareB);
