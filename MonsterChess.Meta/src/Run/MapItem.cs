/*
 * Declares the records for items placed on the board. Each passes its hex and tick to BoardItem,
 * and most also carry a kind or a string id.
 */
using MonsterChess.Meta.Boosts;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Run;

public sealed record PotionItem(Hex At, int Tick) : BoardItem(At, Tick);

// A capture charge of the given ball kind.
public sealed record PokeballItem(
    Hex At,
    int Tick,
    MonsterChess.Meta.Modes.Capture.BallKind Kind = MonsterChess.Meta.Modes.Capture.BallKind.Poke)
    : BoardItem(At, Tick);

/// <summary>
/// Unlike PokeballItem's ball kind, this Kind has no default, so every caller must supply a
/// Vitamin.
/// </summary>
public sealed record VitaminItem(Hex At, int Tick, Vitamin Kind) : BoardItem(At, Tick);

public sealed record EtherItem(Hex At, int Tick, EtherKind Kind) : BoardItem(At, Tick);

public sealed record RareCandyItem(Hex At, int Tick) : BoardItem(At, Tick);

public sealed record TmItem(Hex At, int Tick, string TmId) : BoardItem(At, Tick);

public sealed record AmuletItem(Hex At, int Tick, string AmuletId) : BoardItem(At, Tick);
