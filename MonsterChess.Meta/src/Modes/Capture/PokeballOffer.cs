using MonsterChess.Meta.Run;

namespace MonsterChess.Meta.Modes.Capture;

/// <summary>A ball for sale; priced by <see cref="CaptureRules.BallPrice"/>.</summary>
public sealed record PokeballOffer(BallKind Kind = BallKind.Poke) : ItemOffer
{
    public override BoardItem Item => new PokeballItem(default, 0, Kind);
}
