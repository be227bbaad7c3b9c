using MonsterChess.Content;
using MonsterChess.Meta;
using MonsterChess.Meta.Bots;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Types;
using Xunit;

namespace MonsterChess.Tests.Bots;

/// <summary>The greedy policy's choices that a recorded run rests on.</summary>
public class SmartBotTests
{
    [Theory]
    [InlineData(11, new[] { NodeKind.Wild, NodeKind.Elite }, 1)]      // healthy: the elite
    [InlineData(10, new[] { NodeKind.Wild, NodeKind.Elite }, 0)]      // hurt: the wild node
    [InlineData(10, new[] { NodeKind.Elite, NodeKind.Wild, NodeKind.Wild }, 1)] // a tie goes to the lowest id
    [InlineData(3, new[] { NodeKind.Wild, NodeKind.Boss, NodeKind.Elite }, 1)]  // the boss whatever the HP
    public void ChoosesTheNodeByHp(int hp, NodeKind[] kinds, int chosen)
    {
        var nodes = kinds.Select((kind, id) => new MapNode(id, 2, id, kind, [])).ToArray();
        Assert.Equal(chosen, SmartBot.ChooseNode(nodes, hp).Id);
    }

    public static TheoryData<Offer[], int, int> Offers => new()
    {
        // The stone the board lacks beats everything; Water is Eevee's first branch.
        { [new TmOffer("tm01"), new AmuletOffer("amulet_attack"), new StoneOffer(ElementType.Fire, 1)], 20, 2 },
        { [new StoneOffer(ElementType.Fire, 1), new StoneOffer(ElementType.Water, 1)], 20, 1 },
        // An amulet for the board's types beats one for every type, which beats a TM it can teach.
        { [new TmOffer("tm01"), new AmuletOffer("amulet_attack"), new AmuletOffer("amulet_water")], 20, 2 },
        { [new TmOffer("tm01"), new AmuletOffer("amulet_attack")], 20, 1 },
        // Healing after wins is worth most when hurt.
        { [new AmuletOffer("amulet_catch"), new AmuletOffer("amulet_heal")], 20, 0 },
        { [new AmuletOffer("amulet_catch"), new AmuletOffer("amulet_heal")], 10, 1 },
    };

    [Theory]
    [MemberData(nameof(Offers))]
    public void TakesTheBestOfferForTheBoard(Offer[] offers, int hp, int chosen)
    {
        var party = new Party(GameData.Catalog, Tms.Library);
        foreach (var (species, column) in new[] { (133, 3), (131, 2) })   // Eevee (Normal) and Lapras (Water, Ice)
            Assert.True(party.Recruit(species, 5, new BoardLocation(new Cell(column, 3)), out _).Ok);
        var amulets = GameData.Amulets.ToDictionary(a => a.Id);
        Assert.Equal(chosen, SmartBot.ChooseOffer(party, offers, amulets, hp));
    }

    [Fact]
    public void ArrangesTheBestOnTheBoardAttackersBehindAndTrainsTheNext()
    {
        var party = new Party(GameData.Catalog, Tms.Library);
        Assert.True(party.Recruit(10, 1, new BoardLocation(new Cell(0, 0)), out var weakest).Ok);  // Caterpie, the weakest, on the board
        var ids = new[] { 143, 131, 133, 132, 10, 236 }.Select(species =>
        {
            Assert.True(party.Recruit(species, 5, out var id).Ok);
            return id;
        }).ToArray();
        var (snorlax, lapras, eevee, ditto, caterpie, tyrogue) = (ids[0], ids[1], ids[2], ids[3], ids[4], ids[5]);

        SmartBot.Arrange(party);

        // The level-5 Caterpie has evolved (Metapod needs level 4 and no stones).
        Assert.Equal(11, party.Find(caterpie)!.SpeciesId);
        // The six best stand on the board: attackers in row 1, the rest in row 3, from the centre out.
        Assert.Equal(new Dictionary<int, Cell>
        {
            [snorlax] = new(3, 1), [lapras] = new(2, 1),
            [eevee] = new(3, 3), [ditto] = new(2, 3), [caterpie] = new(4, 3), [tyrogue] = new(1, 3),
        }, party.Board.ToDictionary(p => p.Value, p => p.Key));
        Assert.Equal(new BenchLocation(party.Progression.TrainingSlot), party.LocationOf(weakest));
    }
}
