/*
 * Defines each kind of reward a post-battle chest can offer as a record, so offers compare by
 * value. Item offers produce their battle item on demand, at the default hex with zero as its
 * second argument.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Boosts;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

/// <summary>An offer within a post-battle reward chest.</summary>
public abstract record Offer;

public sealed record MonsterOffer(int SpeciesId, int Level, int Tier = 1,
    MoveSet? Moves = null) : Offer;
public sealed record TmOffer(string TmId) : Offer;
public sealed record StoneOffer(ElementType Type, int Count) : Offer;
public sealed record AmuletOffer(string AmuletId) : Offer;
/// <summary>An offer to gain a whole battle-item.</summary>
public abstract record ItemOffer : Offer { public abstract BoardItem Item { get; } }
/// <summary>
/// Item creates a new object on every read, so two reads never return the same instance.
/// </summary>
public sealed record PotionOffer() : ItemOffer { public override BoardItem Item => new PotionItem(default(Hex), 0); }
public sealed record VitaminOffer(Vitamin Kind) : ItemOffer { public override BoardItem Item => new VitaminItem(default(Hex), 0, Kind); }
public sealed record EtherOffer(EtherKind Kind) : ItemOffer { public override BoardItem Item => new EtherItem(default(Hex), 0, Kind); }
