/*
 * Builds a run offer's card description by matching its runtime type and reading names and tier
 * stars from the content tables; unmatched offers fall back to ToString.
 */
using System.Linq;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Core;

namespace MonsterChess.Game;

public static class OfferText
{
	/// <summary>
	/// The Count 1 stone pattern must come before the general stone case to get the singular
	/// wording.
	/// </summary>
	public static string Describe(Offer offer, GameContent content) => offer switch
	{
		MonsterOffer monster => $"{content.Catalog.ById(monster.SpeciesId).Name}  L{monster.Level} {TierStyle.Stars(monster.Tier)}{Moves(monster, content)}",
		TmOffer tm => "TM: " + content.Tms[tm.TmId].Name + " " + TierStyle.Stars(content.Tms[tm.TmId].Tier),
		StoneOffer { Count: 1 } stone => $"{stone.Type} stone",
		StoneOffer stone => $"{stone.Count} {stone.Type} stones",
		AmuletOffer amulet => content.Amulet(amulet.AmuletId).Name + "\n" + content.Amulet(amulet.AmuletId).Text,
		PotionOffer => "Potion\nHeals 2 HP, saves a fainting monster from the board",
		PokeballOffer ball => CaptureRules.BallName(ball.Kind) + "\nDrag onto a wild or boss enemy: if it faints, the ball may catch it" + Boost(ball.Kind),
		VitaminOffer vitamin => Meta.Boosts.BoostRules.Name(vitamin.Kind) + "\n" + Meta.Boosts.BoostRules.Text(vitamin.Kind),
		EtherOffer ether => Meta.Boosts.BoostRules.Name(ether.Kind) + "\n" + Meta.Boosts.BoostRules.Text(ether.Kind),
		_ => offer.ToString()
	};

	/// <summary>
	/// Only Great, Ultra and Premier balls add a multiplier line; Premier's 7.5 equals three times
	/// Ultra's 2.5.
	/// </summary>
	private static string Boost(BallKind kind) => kind switch
	{
		BallKind.Great => "\nCatch chance x1.5",
		BallKind.Ultra => "\nCatch chance x2.5",
		BallKind.Premier => "\nCatch chance x7.5 (3 Ultra Balls)",
		_ => string.Empty
	};

	private static string Moves(MonsterOffer monster, GameContent content)
	{
		// Without stored moves, previews the species' level-1 joining moves from a fixed seed of 0
		// rather than a live random source.
		string[] names = (monster.Moves
			?? content.Catalog.JoiningMoves(content.Catalog.ById(monster.SpeciesId), 1, new DeterministicRandom(0UL))).Known
			.Select(id => content.Catalog.Spells[id].Name).ToArray();
		// An empty move list adds nothing, so no bare trailing newline is left.
		return names.Length == 0 ? string.Empty : "\n" + string.Join(" · ", names);
	}
}
