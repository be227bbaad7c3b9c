using MonsterChess.Content;
using MonsterChess.Meta;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Saves;
using MonsterChess.Meta.Upgrades;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Xunit;

namespace MonsterChess.Tests.Saves;

/// <summary>A run written to a save file, read back and resumed, on the shipped data.</summary>
public class SaveTests
{
    const ulong Seed = 7;

    static RoguelikeRun NewRun(GameMode? mode = null, ulong seed = Seed, RunStart? start = null) =>
        new(seed, GameData.Catalog, Tms.Library, GameData.Run, GameData.Amulets, GameData.Events, mode, start, GameData.Squads);

    static ResumeOutcome Resume(byte[] file) => RunSnapshot.Restore(RunSnapshot.FromBytes(file)!, (mode, seed) => NewRun(mode, seed));

    static RoguelikeRun Restored(byte[] file)
    {
        var outcome = Resume(file);
        Assert.Null(outcome.Error);
        return outcome.Run;
    }

    /// <summary>Fights the battle at the current node, as the game does, and tells what it came to.</summary>
    static string Fight(RoguelikeRun run)
    {
        var prepared = run.TryStartBattle(out var started);
        Assert.True(started.Ok, started.Reason);
        var result = BattleSimulator.Run(prepared!.Setup);
        var report = run.ResolveBattle(result);
        return $"{prepared.Setup.Seed} {result.Winner} t{result.Ticks} e{result.Events.Count} {report.Outcome} hp{report.HpLost} g{report.GoldGained} d{report.Drops.Count}";
    }

    /// <summary>Battle after battle on the first open road, picking the first offer after a boss.</summary>
    static List<string> Onward(RoguelikeRun run, int battles)
    {
        var log = new List<string>();
        for (var i = 0; i < battles && run.Phase != RunPhase.Lost; i++)
        {
            if (run.Phase == RunPhase.Picking) Assert.True(run.Pick(0).Ok);
            if (run.Phase == RunPhase.OnMap) Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
            log.Add(Fight(run));
            log.Add(RunDigest.Of(run));
        }
        return log;
    }

    /// <summary>What a player does next at a placement with a stray visitor: takes it, meets a seller, the tutor
    /// and the collector, drops a potion and ties a ball, then fights on past the boss into the next act.</summary>
    static List<string> Further(RoguelikeRun run)
    {
        Assert.True(run.TakeVisitor(new BenchLocation(0), out _).Ok);
        run.Party.GrantGold(100);
        run.DevSummonSeller();
        Assert.True(run.OpenStoneShop().Ok);
        Assert.True(run.BuyStone(0, out _).Ok);
        run.DevSummonTutor();
        Assert.True(run.TutorOffers(run.Party.Monsters[0].Id, out _).Ok);
        run.DevSummonCollector();
        Assert.True(run.AcceptCollector().Ok);
        Assert.True(run.BuyItem(run.Shop.Slots.ToList().FindIndex(s => s.Offer is PotionOffer), out _).Ok);
        Assert.True(run.PlacePotion(BoardGeometry.AllHexes[0]).Ok);
        var tied = ((CaptureExtension)run.Extension).SetBall(0);
        Assert.True(tied.Ok, tied.Reason);
        return Onward(run, 6);
    }

    [Fact]
    public void ARunSavedAndRestoredGoesOnAsTheRunNeverSaved()
    {
        var run = NewRun(start: RunStart.None with { LeadLevel = 100 });
        // The game's autosave: a snapshot after each journal entry it writes after.
        var saves = new List<(byte[] File, string Digest, RunPhase Phase)>();
        run.Journal.Recorded += entry =>
        {
            if (RunSnapshot.WritesAfter(run, entry)) saves.Add((RunSnapshot.Of(run, Seed).ToBytes(), RunDigest.Of(run), run.Phase));
        };

        Assert.True(run.ChooseStarter(run.Starters[0]).Ok);
        Assert.True(run.BuyItem(run.Shop.Slots.ToList().FindIndex(s => s.Offer is PokeballOffer), out _).Ok);
        Onward(run, 2);
        var lead = run.Party.Monsters[0];
        var step = run.Party.Catalog.ById(lead.SpeciesId).Evolutions[0];
        foreach (var (type, cost) in step.StoneCosts(step.StoneCount)) run.Party.GrantStones(type, cost);
        Assert.True(run.Party.Evolve(lead.Id, step.TargetId).Ok);
        Assert.True(run.Travel(run.ReachableNodes().First(n => n.Kind == NodeKind.Wild).Id).Ok);
        run.DevSummonVisitor("lost_pokemon");

        var resumed = Restored(saves[^1].File);
        Assert.Equal(RunDigest.Of(run), RunDigest.Of(resumed));
        Assert.Equal(Further(run), Further(resumed));
        Assert.Equal(RunDigest.Of(run), RunDigest.Of(resumed));
        Assert.Equal(2, run.Act);

        // Every autosave outside a battle reads back to the state it was written from.
        foreach (var (file, digest, _) in saves.Where(s => s.Phase != RunPhase.Battle))
        {
            var back = Restored(file);
            Assert.Equal(digest, RunDigest.Of(back));
            Assert.Equal(RunSnapshot.FromBytes(file)!.ToJson(), RunSnapshot.Of(back, Seed).ToJson());
        }
    }

    /// <summary>A run at its first node with a stray visitor, its state as the save's JSON.</summary>
    static (RoguelikeRun Run, JsonNode Json) Placed()
    {
        var run = NewRun();
        Assert.True(run.ChooseStarter(run.Starters[0]).Ok);
        Assert.True(run.Travel(run.ReachableNodes()[0].Id).Ok);
        run.DevSummonVisitor("lost_pokemon");
        return (run, JsonNode.Parse(RunSnapshot.Of(run, Seed).ToJson())!);
    }

    /// <summary>Stones put down at a visitor who takes them are still down after a resume.</summary>
    [Fact]
    public void StonesPutDownAtAVisitorAreResumed()
    {
        var (run, _) = Placed();
        run.DevSummonVisitor("healer");
        run.Party.GrantStones(ElementType.Bug, 10);
        Assert.True(run.PutStones(3, ElementType.Bug, 10).Ok);
        Assert.Equal((ElementType.Bug, 10), Restored(RunSnapshot.Of(run, Seed).ToBytes()).StoneSlot(3));
    }

    [Fact]
    public void ARestoredOpenBattleIsForfeited()
    {
        var (run, _) = Placed();
        run.TryStartBattle(out var started);
        Assert.True(started.Ok && RunSnapshot.WritesAfter(run, run.Journal.Entries[^1]));
        Assert.False(RunSnapshot.WritesAfter(run, new JournalEntry(nameof(run.Collect), [])));

        var back = Restored(RunSnapshot.Of(run, Seed).ToBytes());
        Assert.Equal("Forfeit", back.Journal.Entries[^1].Name);
        Assert.Equal((RunPhase.OnMap, run.Depth, 0), (back.Phase, back.Depth, back.WinStreak));
        Assert.True(back.Hp < run.Hp);
    }

    /// <summary>A file altered, cut short, or of another magic or version is never read.</summary>
    [Theory]
    [InlineData("altered")]
    [InlineData("cut short")]
    [InlineData("magic")]
    [InlineData("version")]
    public void ASuspectFileIsRefused(string how)
    {
        var file = RunSnapshot.Of(Placed().Run, Seed).ToBytes();
        var body = file[..^32];
        if (how == "magic") body[0] = (byte)'X';
        if (how == "version") body[4]++;
        // Signed again, so only the magic or version check can refuse it.
        var key = (byte[])typeof(RunSnapshot).GetField("Key", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        byte[] bad = how switch
        {
            "altered" => [.. body[..^1], (byte)(body[^1] ^ 1), .. file[^32..]],
            "cut short" => file[..^40],
            _ => [.. body, .. HMACSHA256.HashData(key, body)],
        };

        Assert.Null(RunSnapshot.FromBytes(bad));
        Assert.Equal("No readable save.", Resume(bad).Error);
    }

    /// <summary>A save of another format, or whose phase or whole party this version doesn't know, is refused with why.</summary>
    [Theory]
    [InlineData("format", "3", "No readable save.")]
    [InlineData("run/phase", "\"Starter\"", "The save has no phase.")]
    [InlineData("run/party/monsters/0/species", "9999", RoguelikeRun.NothingLeftReason)]
    public void ASaveThisVersionCantReadIsRefusedWithItsReason(string path, string value, string reason)
    {
        var json = Placed().Json;
        var keys = path.Split('/');
        var parent = keys[..^1].Aggregate(json, (node, key) => int.TryParse(key, out var i) ? node[i]! : node[key]!);
        parent[keys[^1]] = JsonNode.Parse(value);

        var outcome = RunSnapshot.Restore(RunSnapshot.FromJson(json.ToJsonString())!, (mode, seed) => NewRun(mode, seed));
        Assert.Equal((null, reason), (outcome.Run, outcome.Error));
    }

    [Fact]
    public void OldIdsLoadThroughSaveRenames()
    {
        var (_, json) = Placed();
        json["run"]!["visitor"] = "lost_pidgey";
        json["run"]!["seen"] = new JsonArray("lost_pidgey");

        var back = RunSnapshot.Restore(RunSnapshot.FromJson(json.ToJsonString())!, (mode, seed) => NewRun(mode, seed)).Run;
        Assert.Equal("lost_pokemon", back.Visitor!.Id);
        Assert.Equal(json["run"]!["visitorSpecies"]!.GetValue<int>(), back.VisitorSpecies);
        Assert.Equal("lost_pokemon", RunSnapshot.Of(back, Seed).State["seen"]![0]!.GetValue<string>());
    }

    [Fact]
    public void PlayStatsRoundTripAndRefuseATamperedFile()
    {
        var stats = new PlayStats();
        stats.AddBattle(61_000);
        stats.AddBattle(-5);
        var file = stats.ToBytes();
        Assert.Equal(61_000, PlayStats.FromBytes(file).BattleMilliseconds);
        file[6] ^= 1;
        Assert.Equal(0, PlayStats.FromBytes(file).BattleMilliseconds);
    }

    [Fact]
    public void JournalArgsReadBackWhatTheyWrote()
    {
        Assert.Equal(-3, JournalArgs.Int(JournalArgs.Encode(-3)));
        Assert.False(JournalArgs.Bool(JournalArgs.Encode(false)));
        Assert.Equal(["~", null], new[] { "~", null }.Select(s => JournalArgs.Str(JournalArgs.Encode(s))));
        Assert.Equal(RunPhase.Picking, JournalArgs.Enum<RunPhase>(JournalArgs.Encode(RunPhase.Picking)));
        Assert.Equal(new Hex(-2, 5), JournalArgs.Hex(JournalArgs.Encode(new Hex(-2, 5))));
        Location[] at = [new BoardLocation(new Cell(3, 1)), new BenchLocation(4)];
        Assert.Equal(at, at.Select(l => JournalArgs.Location(JournalArgs.Encode(l))));
        Assert.Throws<FormatException>(() => JournalArgs.Enum<RunPhase>("Won"));
    }
}
