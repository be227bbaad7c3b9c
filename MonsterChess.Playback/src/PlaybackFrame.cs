/*
 * Holds one immutable playback snapshot: its tick, unit and effect frames, an optional winner, and
 * the scenery.
 */
namespace MonsterChess.Playback;

using MonsterChess.Sim.Units;
using System.Collections.Generic;

public sealed record PlaybackFrame(
    double Tick,
    IReadOnlyList<UnitFrame> Units,
    IReadOnlyList<EffectFrame> Effects,
    Team? Winner,
    Scenery Scenery
);
