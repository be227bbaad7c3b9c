using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using MonsterChess.Content;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Saves;

/// <summary>
/// The snapshot's saved ids, checked against the running catalogs. Every saved species, move,
/// TM, amulet and event is first passed through the renames tables and then looked up in this
/// build's content; an id that is no longer there comes back as null, so a stale save costs
/// one entry rather than the whole file.
/// </summary>
internal sealed class SaveIds
{
	/// <summary>
	/// The live catalog also supplies spells and starter moves, which the hashed sets below do not.
	/// </summary>
	readonly SpeciesCatalog catalog;
	readonly HashSet<int> species;
	readonly IReadOnlyDictionary<string, TmSpec> tms;
	readonly HashSet<string> amulets;
	readonly IReadOnlyList<EventSpec> events;
	readonly IReadOnlyDictionary<int, int> speciesRenames;
	readonly IReadOnlyDictionary<string, string> moveRenames, tmRenames, amuletRenames, eventRenames;

	public SaveIds(SpeciesCatalog catalog, IReadOnlyDictionary<string, TmSpec> tms,
		IEnumerable<AmuletSpec> amulets, IReadOnlyList<EventSpec> events)
		: this(catalog, tms, amulets, events, SaveRenames.Species, SaveRenames.Moves,
			SaveRenames.Tms, SaveRenames.Amulets, SaveRenames.Events)
	{
	}

	// The renames tables are parameters here: the constructor above passes the live tables,
	// tests can pass their own.
	internal SaveIds(SpeciesCatalog catalog, IReadOnlyDictionary<string, TmSpec> tms,
		IEnumerable<AmuletSpec> amulets, IReadOnlyList<EventSpec> events,
		IReadOnlyDictionary<int, int> speciesRenames,
		IReadOnlyDictionary<string, string> moveRenames, IReadOnlyDictionary<string, string> tmRenames,
		IReadOnlyDictionary<string, string> amuletRenames, IReadOnlyDictionary<string, string> eventRenames)
	{
		this.catalog = catalog;
		// Species ids are copied into a set once so each lookup does not scan the catalog.
		species = catalog.All.Select(s => s.Id).ToHashSet();
		this.tms = tms;
		// Ordinal, to match the renames tables: ids compare by exact characters, not by culture.
		this.amulets = amulets.Select(a => a.Id).ToHashSet(StringComparer.Ordinal);
		this.events = events;
		this.speciesRenames = speciesRenames;
		this.moveRenames = moveRenames;
		this.tmRenames = tmRenames;
		this.amuletRenames = amuletRenames;
		this.eventRenames = eventRenames;
	}

	/// <summary>The id in this build's catalog, or null when the species is not there.</summary>
	public int? Species(int id)
	{
		// One step of renaming only: a renamed id is not looked up again, so a table chain A=>B,
		// B=>C leaves A at B.
		int renamed = speciesRenames.TryGetValue(id, out int to) ? to : id;
		return species.Contains(renamed) ? renamed : null;
	}

	/// <summary>
	/// A non-integer or missing node, or a number too large for int, reads as an unknown species.
	/// </summary>
	public int? Species(JsonNode? node)
		=> node is JsonValue v && v.TryGetValue(out int id) ? Species(id) : null;

	public string? Move(string id) => Known(id, moveRenames, catalog.Spells.ContainsKey);

	public string? Tm(string id) => Known(id, tmRenames, tms.ContainsKey);
	public string? Amulet(string id) => Known(id, amuletRenames, amulets.Contains);
	public EventSpec? Event(string id)
	{
		// Events are a list, so each lookup is a linear scan; the first event with the id wins
		// when ids repeat.
		string? known = Known(id, eventRenames, e => events.Any(x => x.Id == e));
		return known is null ? null : events.First(x => x.Id == known);
	}

	/// <summary>A restored move set of up to four slots. Moves this build does not know are
	/// dropped; a set left with none falls back to the species' starter move.</summary>
	public MoveSet Moves(JsonArray? slots, int speciesId)
	{
		// Slots keep their positions: an unknown move leaves a null gap rather than shifting later
		// moves up.
		string?[] got = new string?[4];
		// Entries past the fourth are ignored, and a null or short array leaves the rest of the
		// slots empty.
		for (int i = 0; i < 4 && slots is not null && i < slots.Count; i++) {
			got[i] = Move(SaveJson.Str(slots[i]));
		}

		// Example: slots ["tackle","gone"] with "gone" unknown gives [tackle, null, null, null];
		// if both were unknown the set holds only the starter move.
		return got.Any(m => m is not null)
			? new MoveSet(got)
			: new MoveSet(catalog.StarterMove(catalog.ById(speciesId)).Id);
	}

	static string? Known(string id, IReadOnlyDictionary<string, string> renames, Func<string, bool> exists)
	{
		// A missing or non-string JSON value reaches here as null and counts as unknown.
		if (id is null) {
			return null;
		}

		// The existence check runs on the renamed id, so a rename to an id this build lacks still
		// comes back null.
		string renamed = renames.TryGetValue(id, out string? to) ? to : id;
		return exists(renamed) ? renamed : null;
	}
}

/// <summary>
/// Tolerant JSON reads and writes for the save format: a value of the wrong kind reads as the
/// fallback or null instead of throwing.
/// </summary>
internal static class SaveJson
{
	/// <summary>
	/// A missing key, a non-number, a fraction or a value outside int range all give the fallback.
	/// </summary>
	public static int Int(JsonObject o, string key, int fallback = 0) => Int(o?[key], fallback);

	public static int Int(JsonNode? node, int fallback = 0)
		=> node is JsonValue v && v.TryGetValue(out int i) ? i : fallback;

	public static bool Bool(JsonObject o, string key)
		=> o?[key] is JsonValue v && v.TryGetValue(out bool b) && b;

	public static string? Str(JsonObject o, string key) => Str(o?[key]);
	public static string? Str(JsonNode? node) => node is JsonValue v && v.TryGetValue(out string? s) ? s : null;
	public static JsonArray Arr(JsonObject o, string key) => o?[key] as JsonArray ?? [];
	public static JsonObject? Obj(JsonObject o, string key) => o?[key] as JsonObject;

	/// <summary>The name's enum value, or null for anything unknown.</summary>
	public static T? Enum<T>(string name) where T : struct, Enum =>
		name is not null && System.Enum.TryParse(name, out T value) && System.Enum.IsDefined(value) ? value : null;

	/// <summary>
	/// The random generator's four state words, written as invariant-culture unsigned integer
	/// strings.
	/// </summary>
	public static JsonArray Words(DeterministicRandom random)
		=> new(random.SaveState().Select(w => (JsonNode?)JsonValue.Create(w.ToString(CultureInfo.InvariantCulture))).ToArray());

	public static void Load(DeterministicRandom random, JsonNode? words)
	{
		// Anything but exactly four entries leaves the generator untouched, as does any entry
		// below.
		if (words is not JsonArray a || a.Count is not 4) {
			return; // no saved state: keep whatever state the generator has
		}

		uint[] got = new uint[4];
		for (int i = 0; i < 4; i++) {
			// Words are parsed into a scratch array first, so a bad word part-way through never
			// leaves the generator half loaded.
			if (!uint.TryParse(Str(a[i]), NumberStyles.None, CultureInfo.InvariantCulture, out got[i])) {
				return;
			}
		}

		// Never hand the generator an all-zero state.
		if ((got[0] | got[1] | got[2] | got[3]) is 0) {
			return;
		}

		random.LoadState(got);
	}

	public static JsonArray Hex(Hex hex) => new() { hex.Q, hex.R };

	public static Hex? Hex(JsonNode? node) =>
		node is JsonArray a && a.Count is 2 && a[0] is JsonValue x && x.TryGetValue(out int q)
		                                    && a[1] is JsonValue y && y.TryGetValue(out int r)
			? new Hex(q, r)
			: null;

	/// <summary>
	/// A location as <c>{"bench":n}</c> or <c>{"cell":[column,row]}</c>; any other kind of
	/// location is refused.
	/// </summary>
	public static JsonObject? Location(Location at) => at switch {
		BoardLocation board => new JsonObject { ["cell"] = new JsonArray { board.Cell.Column, board.Cell.Row } },
		BenchLocation slot => new JsonObject { ["bench"] = slot.Slot },
		_ => throw new ArgumentException($"Unknown location {at}.", nameof(at)),
	};

	public static Location? Location(JsonNode? node)
	{
		if (node is not JsonObject o) {
			return null;
		}

		// A valid cell is preferred over a bench slot when an object carries both keys.
		if (o["cell"] is JsonArray c && c.Count is 2 && c[0] is JsonValue cx && cx.TryGetValue(out int column)
		    && c[1] is JsonValue cy && cy.TryGetValue(out int row)) {
			return new BoardLocation(new Cell(column, row));
		}

		return o["bench"] is JsonValue bv && bv.TryGetValue(out int slot) ? new BenchLocation(slot) : null;
	}

	public static JsonArray Strings(IEnumerable<string> items)
		=> new(items.Select(s => (JsonNode?)JsonValue.Create(s)).ToArray());

	public static JsonArray Ints(IEnumerable<int> items)
		=> new(items.Select(i => (JsonNode?)JsonValue.Create(i)).ToArray());

	public static IEnumerable<string> Strings(JsonArray array)
		=> array.Select(Str).OfType<string>();

	public static IEnumerable<int> Ints(JsonArray array)
		=> array.Where(n => n is JsonValue v && v.TryGetValue(out int _)).Select(n => Int(n));
}
