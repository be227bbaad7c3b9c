/*
 * Checks that OfferText.Describe turns each kind of shop offer into its exact display text, one
 * theory row per offer. Monster offers give name, level and stars with the moves on a second line,
 * while item offers add a description line where they have one.
 */
using MonsterChess.Content;
using MonsterChess.Game;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Types;
using Xunit;

namespace MonsterChess.Tests.Game;

public class OfferTextTests
{
    /// <summary>
    /// Built once and handed to Describe for every row, which reads names from it.
    /// </summary>
    private static readonly GameContent Content = GameContent.Build();

    /// <summary>
    /// In the Caterpie row the MoveSet's middle slot is null and the expected text joins only the
    /// two named moves with " · ". The stone rows expect "Fire stone" for a count of 1 and "3 Water
    /// stones" for 3.
    /// </summary>
    public static TheoryData<Offer, string> Offers => new()
    {
        // Without preset moves the preview rolls the species' level-1 joining moves.
        { new MonsterOffer(133, 5, 2), "Eevee  L5 ★★\nTackle" },
        { new MonsterOffer(10, 3, 1, new MoveSet("bug_bite", null, "string_shot")), "Caterpie  L3 ★\nBug Bite · String Shot" },
        { new TmOffer("tm01"), "TM: Body Slam ★" },
        { new StoneOffer(ElementType.Fire, 1), "Fire stone" },
        { new StoneOffer(ElementType.Water, 3), "3 Water stones" },
        { new AmuletOffer("amulet_attack"), "Power Charm\n+10% Attack for every monster." },
        { new PotionOffer(), "Potion\nHeals 2 HP, saves a fainting monster from the board" },
        { new PokeballOffer(BallKind.Poke), "Poké Ball\nDrag onto a wild or boss enemy: if it faints, the ball may catch it" },
        { new PokeballOffer(BallKind.Premier), "Premier Ball\nDrag onto a wild or boss enemy: if it faints, the ball may catch it\nCatch chance x7.5 (3 Ultra Balls)" },
        { new VitaminOffer(Vitamin.Iron), "Iron\nRaises one monster's Defense by 5%, up to 3 per monster, then by 1% each up to 30%, then by 0.5% each up to 100%, then by 0.1% each." },
        { new EtherOffer(EtherKind.Max), "Max Ether\nOne move casts 1/3 of the bar sooner. Never below half the bar." },
    };

    [Theory]
    [MemberData(nameof(Offers))]
    public void DescribesEachKindOfOffer(Offer offer, string text) => Assert.Equal(text, OfferText.Describe(offer, Content));
}
