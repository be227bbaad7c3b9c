/*
 * Converts offers and board items to and from JSON objects tagged by a "kind" string. Each write
 * first asks the game mode for its own form and falls back to the built-in kinds. Each read
 * handles the built-in kinds and hands any other kind to the mode. Ids and enum names are resolved
 * on read, through SaveIds or SaveJson, and an entry whose id or name does not resolve reads as
 * null rather than throwing. Writes throw ArgumentException for a type that neither the mode nor
 * the switch knows.
 */
using System.Text.Json.Nodes;
using MonsterChess.Content;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Saves;

/// <summary>
/// One <see cref="Offer"/> or <see cref="BoardItem"/> as JSON, the form a snapshot's situation, a loot die and a
/// resumable choice all wear. A mode's own offer is written and read by said mode, so a snapshot gains one without here
/// knowing it.
/// </summary>
internal static class OfferJson
{
    public static JsonObject Write(Offer offer, GameMode mode)
    {
        // A non-null result from the mode is returned as it stands, so the mode's form wins over
        // the built-in kinds for the same offer.
        var extra = mode.WriteOffer(offer);
        if (extra is not null) return extra;

        // A monster with no moveset writes "moves" as JSON null; otherwise the four-slot array
        // from Moves is written.
        return offer switch
        {
            MonsterOffer monster => new JsonObject
            {
                ["kind"] = "monster", ["species"] = monster.SpeciesId, ["level"] = monster.Level, ["tier"] = monster.Tier,
                ["moves"] = monster.Moves is { } moves ? Moves(moves) : null,
            },
            TmOffer tm => new JsonObject { ["kind"] = "tm", ["id"] = tm.TmId },
            StoneOffer stone => new JsonObject { ["kind"] = "stone", ["type"] = stone.Type.ToString(), ["count"] = stone.Count },
            AmuletOffer amulet => new JsonObject { ["kind"] = "amulet", ["id"] = amulet.AmuletId },
            PotionOffer => new JsonObject { ["kind"] = "potion" },
            VitaminOffer vitamin => new JsonObject { ["kind"] = "vitamin", ["type"] = vitamin.Kind.ToString() },
            EtherOffer ether => new JsonObject { ["kind"] = "ether", ["type"] = ether.Kind.ToString() },
            _ => throw new ArgumentException("A snapshot can't hold a " + offer.GetType().Name + ".", nameof(offer)),
        };
    }

    /// <summary>
    /// Level, tier and stone count default to 1 when absent and are clamped to at least 1, so a
    /// saved level of 0 or -3 reads back as level 1. A monster whose species id no longer resolves
    /// reads as null, and its moves are only resolved against a species that did.
    /// </summary>
    public static Offer? ReadOffer(JsonNode? node, SaveIds ids, GameMode mode) =>
        node is not JsonObject saved ? null : SaveJson.Str(saved, "kind") switch
        {
            "monster" => ids.Species(saved["species"]) is { } species
                ? new MonsterOffer(species, Math.Max(1, SaveJson.Int(saved, "level", 1)), Math.Max(1, SaveJson.Int(saved, "tier", 1)), saved["moves"] is JsonArray moves ? ids.Moves(moves, species) : null)
                : null,
            "tm" => ids.Tm(SaveJson.Str(saved, "id")) is { } tm ? new TmOffer(tm) : null,
            "stone" => SaveJson.Enum<ElementType>(SaveJson.Str(saved, "type")) is { } elem ? new StoneOffer(elem, Math.Max(1, SaveJson.Int(saved, "count", 1))) : null,
            "amulet" => ids.Amulet(SaveJson.Str(saved, "id")) is { } amulet ? new AmuletOffer(amulet) : null,
            "potion" => new PotionOffer(),
            "vitamin" => SaveJson.Enum<Vitamin>(SaveJson.Str(saved, "type")) is { } vit ? new VitaminOffer(vit) : null,
            "ether" => SaveJson.Enum<EtherKind>(SaveJson.Str(saved, "type")) is { } ether ? new EtherOffer(ether) : null,
            var kind => mode.ReadOffer(kind, saved),
        };

    public static JsonObject Write(BoardItem item, GameMode mode)
    {
        // As with offers, the mode gets the first chance to write the item; the switch only runs
        // when the mode returns null.
        var core = mode.WriteItem(item) ?? (item switch
        {
            StoneItem stone => new JsonObject { ["kind"] = "stone", ["type"] = stone.Type.ToString() },
            TmItem tm => new JsonObject { ["kind"] = "tm", ["id"] = tm.TmId },
            AmuletItem amulet => new JsonObject { ["kind"] = "amulet", ["id"] = amulet.AmuletId },
            PotionItem => new JsonObject { ["kind"] = "potion" },
            VitaminItem vitamin => new JsonObject { ["kind"] = "vitamin", ["type"] = vitamin.Kind.ToString() },
            EtherItem ether => new JsonObject { ["kind"] = "ether", ["type"] = ether.Kind.ToString() },
            RareCandyItem => new JsonObject { ["kind"] = "rareCandy" },
            _ => throw new ArgumentException("A snapshot can't hold a " + item.GetType().Name + ".", nameof(item)),
        });
        // Position and tick are set after the kind fields, so every item, a mode's included,
        // carries them, and they replace any "at" or "tick" a mode wrote.
        core["at"] = SaveJson.Hex(item.At);
        core["tick"] = item.Tick;

        return core;
    }

    public static BoardItem? ReadItem(JsonNode? node, SaveIds ids, GameMode mode)
    {
        // An item without a readable "at" hex is dropped before its kind is looked at.
        if (node is not JsonObject saved || SaveJson.Hex(saved["at"]) is not { } at) return null;
        var tick = SaveJson.Int(saved, "tick");

        // The mode's ReadItem gets the already-read position and tick, so a mode only parses its
        // own fields.
        return SaveJson.Str(saved, "kind") switch
        {
            "stone" => SaveJson.Enum<ElementType>(SaveJson.Str(saved, "type")) is { } elem ? new StoneItem(at, tick, elem) : null,
            "tm" => ids.Tm(SaveJson.Str(saved, "id")) is { } tm ? new TmItem(at, tick, tm) : null,
            "amulet" => ids.Amulet(SaveJson.Str(saved, "id")) is { } amulet ? new AmuletItem(at, tick, amulet) : null,
            "potion" => new PotionItem(at, tick),
            "vitamin" => SaveJson.Enum<Vitamin>(SaveJson.Str(saved, "type")) is { } vit ? new VitaminItem(at, tick, vit) : null,
            "ether" => SaveJson.Enum<EtherKind>(SaveJson.Str(saved, "type")) is { } ether ? new EtherItem(at, tick, ether) : null,
            "rareCandy" => new RareCandyItem(at, tick),
            null => null,
            var kind => mode.ReadItem(kind, saved, at, tick),
        };
    }

    /// <summary>A moveset as its four ids, null where a slot is empty. Four always, so the array reads the same to a person.</summary>
    public static JsonArray Moves(MoveSet moves) => new(Enumerable.Range(0, 4).Select(i =>
    {
        // Slots 0 to 3 are read by index, so the array length never depends on how many moves are
        // set.
        var move = moves[i];

        // An empty slot stays as a JSON null, which keeps each move at its own position.
        return move is null ? null : JsonValue.Create(move);
    }).ToArray());
}
