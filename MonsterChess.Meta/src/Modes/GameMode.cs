using System.Text.Json.Nodes;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Playbook;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Modes;

/// <summary>
/// A way to play a run: its numbers, map, visitors, shop floor and the extension that rides the
/// run. Capture is the mode every run is built in.
/// </summary>
public sealed class GameMode
{
    /// <summary>Capture mode: the team grows by catching, the shop sells balls and no monsters.</summary>
    public static GameMode Capture { get; } = new("capture", new CaptureProgression(), PartyLimits.Standard);

    private GameMode(string id, Progression progression, PartyLimits partyLimits)
    {
        Id = id;
        Progression = progression;
        PartyLimits = partyLimits;
    }

    /// <summary>The name saves and digests know the mode by.</summary>
    public string Id { get; }

    public Progression Progression { get; }

    public PartyLimits PartyLimits { get; }

    /// <summary>How many steps ahead a node can be previewed.</summary>
    public int PreviewSteps => 2;

    public bool HasBenchSeller => true;

    public bool HasDayCare => true;

    public bool HasNaturalist => true;

    public bool HasRancher => true;

    /// <summary>The shape of an act's map.</summary>
    public MapShape MapShapeFor(int act) => MapShape.Standard;

    /// <summary>The depth enemies are rolled at for a run depth.</summary>
    public int EnemyDepth(int depth) => depth;

    /// <summary>The chance, in percent, that a boss is a legendary set: from act 10 on.</summary>
    public int MythicalBossChancePercent(int act) => act >= 10 ? 5 : 0;

    /// <summary>The mode's part of the run.</summary>
    public ModeExtension Extend(RoguelikeRun run) => new CaptureExtension(run);

    /// <summary>The mode's own tab in the playbook, after the common ones; null for none.</summary>
    public PlaybookTab? ExtraPlaybookTab() => CapturePlaybook.Tab();

    /// <summary>
    /// The shop floor: four slots of balls, drawn by the act's ball weights, the last one a Potion;
    /// the second slot sometimes holds a vitamin or an Ether instead.
    /// </summary>
    public IEnumerable<ShopSlot> StockShop(OfferBuilder offers, int act, DeterministicRandom rng)
    {
        var weights = CaptureRules.BallWeights(act);
        for (var slot = 0; slot < 3; slot++)
        {
            if (slot == 1 && rng.Chance(BoostRules.ShopBoostChancePercent))
            {
                var (boost, price) = BoostRules.Offer(rng);
                yield return new ShopSlot(boost, price);
                continue;
            }

            var kind = (BallKind)OfferBuilder.DrawTier(weights, Enumerable.Repeat(1, weights.Count).ToArray(), rng);
            yield return new ShopSlot(new PokeballOffer(kind), CaptureRules.BallPrice(kind));
        }

        yield return new ShopSlot(new PotionOffer(), CaptureRules.PotionPrice);
    }

    /// <summary>The mode's own offers as JSON, or null for the built-in kinds.</summary>
    internal JsonObject? WriteOffer(Offer offer) => offer is PokeballOffer ball
        ? new JsonObject { ["kind"] = "ball", ["type"] = ball.Kind.ToString() }
        : null;

    /// <summary>A mode offer back from JSON, or null when the kind or its fields are unknown.</summary>
    internal Offer? ReadOffer(string? kind, JsonObject saved) =>
        kind == "ball" && SaveJson.Enum<BallKind>(SaveJson.Str(saved, "type")) is { } ball ? new PokeballOffer(ball) : null;

    /// <summary>The mode's own items as JSON, or null for the built-in kinds.</summary>
    internal JsonObject? WriteItem(BoardItem item) => item is PokeballItem ball
        ? new JsonObject { ["kind"] = "ball", ["type"] = ball.Kind.ToString() }
        : null;

    /// <summary>A mode item back from JSON, or null when the kind or its fields are unknown.</summary>
    internal BoardItem? ReadItem(string kind, JsonObject saved, Hex at, int tick) =>
        kind == "ball" && SaveJson.Enum<BallKind>(SaveJson.Str(saved, "type")) is { } ball ? new PokeballItem(at, tick, ball) : null;

    public override string ToString() => Id;
}
