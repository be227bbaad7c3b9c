using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Saves;

/// <summary>
/// Version 2 of the save format: the run's mode, its seed, the time played so far, and
/// <see cref="RoguelikeRun.WriteSnapshot"/>'s own JSON inside.
/// </summary>
/// <param name="PlaySeconds">How long the run has been played so far, in whole seconds. A save
/// without this field comes back with zero.</param>
public sealed record RunSnapshot(string Mode, ulong Seed,
				 int PlaySeconds,
				 JsonObject State) {
	/// <summary>The wrapper format this build writes and reads.</summary>
	public const int Format = 2;

	/// <summary>
	/// The first bytes of every file; FromBytes refuses a file that does not start with these.
	/// </summary>
	internal static readonly byte[] Magic = "PKRR"u8.ToArray();
	internal const byte FileVersion = 1;

	/// <summary>Time spent in battle so far, in whole seconds.</summary>
	public int BattleSeconds { get; init; }

	// The file carries an HMAC over its contents. This does not make the file secret and does
	// not stop a deliberate fake; it catches accidental corruption and casual edits.
	private static readonly byte[] Key = "REPLACE_WITH_RUN_SAVE_KEY"u8.ToArray();
	/// <summary>
	/// The length of an HMAC-SHA256 tag, which ToBytes appends after the compressed body.
	/// </summary>
	private const int MacLength = 32;

	/// <summary>
	/// The run's JSON is taken now, so later changes to the run do not reach this snapshot.
	/// </summary>
	public static RunSnapshot Of(RoguelikeRun run, ulong seed, int playSeconds = 0, int battleSeconds = 0)
		=> new(run.Mode.Id, seed, playSeconds, run.WriteSnapshot()) { BattleSeconds = battleSeconds };

	/// <summary>
	/// Whether a snapshot should be written after <paramref name="run"/> has processed the
	/// action that produced <paramref name="entry"/>: after every action taken outside a
	/// battle, and after the action that started one (<c>TryStartBattle</c>). Actions taken
	/// while a battle is open are not written.
	/// </summary>
	public static bool WritesAfter(RoguelikeRun run, JournalEntry entry)
		=> run.Phase is not RunPhase.Battle || entry.Name == nameof(RoguelikeRun.TryStartBattle);

	/// <summary>
	/// The seed goes out as a decimal string because a JSON number cannot hold every ulong exactly;
	/// the run state is reparsed so the output never shares nodes with State.
	/// </summary>
	public string ToJson() => new JsonObject {
		["format"] = Format,
		["mode"] = Mode,
		["seed"] = Seed.ToString(CultureInfo.InvariantCulture),
		["playSeconds"] = PlaySeconds,
		["battleSeconds"] = BattleSeconds,
		["run"] = JsonNode.Parse(State.ToJsonString()),
	}.ToJsonString();

	/// <summary>Null for anything that is not a version-2 file with a mode, a seed and a run.</summary>
	public static RunSnapshot? FromJson(string json)
	{
		try {
			// NumberStyles.None refuses signs, spaces and separators, so only the plain digits
			// ToJson writes parse as a seed.
			if (JsonNode.Parse(json) is not JsonObject root || SaveJson.Int(root, "format") != Format
			    || SaveJson.Str(root, "mode") is not { } mode
			    || !ulong.TryParse(SaveJson.Str(root, "seed"), NumberStyles.None, CultureInfo.InvariantCulture, out ulong seed)
			    || SaveJson.Obj(root, "run") is not { } state) {
				return null;
			}

			// Negative times read as zero; the state is reparsed so the snapshot never holds a
			// node that also sits in the parsed root.
			return new RunSnapshot(mode, seed, Math.Max(0, SaveJson.Int(root, "playSeconds"))
				, (JsonObject)JsonNode.Parse(state.ToJsonString())!)
				{ BattleSeconds = Math.Max(0, SaveJson.Int(root, "battleSeconds")) };
		} catch (Exception e) when (e is JsonException or ArgumentException or InvalidOperationException or FormatException) {
			// An unreadable save comes back as null, like every other unreadable save.
			return null;
		}
	}

	public byte[] ToBytes()
	{
		using var file = new MemoryStream();
		file.Write(Magic);
		file.WriteByte(FileVersion);
		// The DeflateStream must be disposed before ToArray, or its last block is not yet flushed
		// into the file.
		byte[] compressed;
		using (var deflate = new DeflateStream(file, CompressionLevel.Optimal, leaveOpen: true))
			deflate.Write(Encoding.UTF8.GetBytes(ToJson()));
		compressed = file.ToArray();
		// The MAC covers magic, version and body together, so a change to any of them fails the
		// check.
		return compressed.Concat(HMACSHA256.HashData(Key, compressed)).ToArray();
	}

	/// <summary>The version-2 codec. Null for anything suspect: too short, a MAC that does not
	/// match, the wrong magic or file version, or a body that does not decompress or parse.</summary>
	public static RunSnapshot? FromBytes(byte[]? file)
	{
		// Shortest possible file: four magic bytes, one version byte and a 32-byte MAC, with an
		// empty body.
		if (file is null || file.Length < Magic.Length + 1 + MacLength) {
			return null;
		}

		var compressed = file[..^MacLength];
		// The MAC is checked before anything else is trusted; the fixed-time comparison takes as
		// long whatever byte first differs.
		if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(Key, compressed), file.AsSpan()[^MacLength..])
		    || !compressed.AsSpan(0, Magic.Length).SequenceEqual(Magic)) {
			return null;
		}

		if (compressed[Magic.Length] is not FileVersion) {
			return null; // a file written in another file version
		}

		try {
			// The body starts after the magic and the version byte and runs to just before the
			// MAC.
			using var deflate = new DeflateStream(new MemoryStream(compressed, Magic.Length + 1,
				compressed.Length - Magic.Length - 1), CompressionMode.Decompress);
			using var reader = new StreamReader(deflate, Encoding.UTF8);
			// A body that is not valid JSON comes back as null from FromJson; a body that does
			// not decompress is caught below.
			return FromJson(reader.ReadToEnd());
		} catch (InvalidDataException) {
			return null;
		}
	}

	/// <summary>
	/// Rebuilds a run from <paramref name="save"/> through <paramref name="newRun"/>. The outcome
	/// carries either the run or the reason it could not be restored.
	/// </summary>
	public static ResumeOutcome Restore(RunSnapshot save, System.Func<GameMode, ulong, RoguelikeRun> newRun)
	{
		if (save is null) {
			return new ResumeOutcome(null, "No readable save.");
		}

		try {
			// Always built in Capture mode; the saved Mode string is not consulted here.
			var run = newRun(GameMode.Capture, save.Seed);
			// The run reads its own copy of the state, so a failed or partial read leaves the
			// snapshot as it was.
			string? error = run.ReadSnapshot((JsonObject)JsonNode.Parse(save.State.ToJsonString())!);
			if (error is not null) {
				return new ResumeOutcome(null, error);
			}

			// A restored run never resumes a battle: one that was open is forfeited.
			if (run.Phase is RunPhase.Battle) {
				// Battles are never snapshotted mid-way, so a battle open at load can only be
				// resumed from its first action; forfeiting keeps the run consistent.
				run.Forfeit();
			}

			return new ResumeOutcome(run, null);
		} catch (Exception e) when (e is InvalidOperationException or ArgumentException or FormatException or IndexOutOfRangeException or KeyNotFoundException or OverflowException) {
			// The file was authentic and decoded, but the run it records is unusable.
			return new ResumeOutcome(null, "The save could not be read: " + e.Message);
		}
	}
}
