using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;

namespace MonsterChess.Game;

//= Offer → card style name.
// A monster's card takes its band's colour; TMs and balls take their tier's.
public static class OfferStyle
{
	/// <summary>
	/// Arms match top to bottom, so specific offers must stay above ItemOffer; unmatched offers get
	/// the amulet card.
	/// </summary>
	public static string For(Offer offer, GameContent content) => offer switch
	{
		MonsterOffer monster => TierStyle.BandCard(monster.Tier),
		TmOffer tm => TierStyle.Card(content.Tms[tm.TmId].Tier),
		StoneOffer _ => "CardStone",
		PokeballOffer ball => TierStyle.Card(CaptureRules.BallTier(ball.Kind)),
		ItemOffer _ => TierStyle.Card(1),
		_ => "CardAmulet"
	};
}
