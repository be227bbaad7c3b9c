/*
 * Picks a run offer's card icon by matching its runtime type; a TM's icon follows the type of the
 * spell it teaches.
 */
using Godot;
using MonsterChess.Meta.Run;

namespace MonsterChess.Game;

public static class OfferIcon
{
	/// <summary>
	/// Unmatched offer types yield null rather than a default icon.
	/// </summary>
	public static Texture2D For(Offer offer, GameContent content) => offer switch
	{
		MonsterOffer monster => Icons.Species(monster.SpeciesId),
		TmOffer tm => Icons.Tm(content.Tms[tm.TmId].Spell.Type),
		StoneOffer stone => Icons.ShiningStone(stone.Type),
		AmuletOffer amulet => Icons.Amulet(amulet.AmuletId),
		PotionOffer => Icons.Potion,
		Meta.Modes.Capture.PokeballOffer ball => Icons.Ball(ball.Kind),
		VitaminOffer vitamin => Icons.Vitamin(vitamin.Kind),
		EtherOffer ether => Icons.Ether(ether.Kind),
		_ => null
	};
}
