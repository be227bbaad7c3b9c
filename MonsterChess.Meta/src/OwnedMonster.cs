using MonsterChess.Content;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Run;

namespace MonsterChess.Meta;

/// <summary>A player monster: a species plus this player's draft-picked moves.</summary>
public sealed class OwnedMonster
{
	/// <summary>How many drawn moves can wait to be learned; when full, a new one pushes out
	/// the oldest.</summary>
	public const int MaxAvailable = 4;

	private readonly List<string> available = [];
	/// <summary>Boost consumption: spent vitamins per stat and spent berries per move
	/// slot, indexed <c>(int)kind</c>/<c>slot</c>. These are what got consumed — a save
	/// restores them verbatim, never a recompute.</summary>
	private readonly int[] vitamins = new int[6];
	/// <summary>
	/// Not readonly because RestoreBoosts replaces the whole array.
	/// </summary>
	private int[] castCuts = new int[4];

	internal OwnedMonster(int id, int speciesId, int level = 1)
	{
		// Level below 1 is rejected; Restore clamps instead of throwing.
		if (level < 1) throw new ArgumentOutOfRangeException(nameof(level));
		Id = id;
		SpeciesId = speciesId;
		Level = level;
	}

	/// <summary>Stable party identity, minted by <see cref="Party"/> and carried through the
	/// save, so views can tell <i>which</i> monster changed.</summary>
	public int Id { get; }

	public int SpeciesId { get; internal set; }

	/// <summary>Giant size; rolled elsewhere, the party only stores the answer.</summary>
	public GiantSize Giant { get; internal set; }

	/// <summary>Whether this monster is shiny.</summary>
	public bool Shiny { get; internal set; }

	public int Level { get; private set; } = 1;

	public int Xp { get; private set; }

	public MoveSet Moves { get; internal set; } = MoveSet.None;

	public IReadOnlyList<string> Available => available;

	/// <summary>Whether a drawn move arrived that the player has not seen yet.</summary>
	public bool HasNewMoves { get; internal set; }

	/// <summary>Herd permanence: accumulated permille, capped at 200.</summary>
	public int HerdPermille { get; private set; }

	/// <summary>Count of a vitamin consumed on this monster.</summary>
	public int Vitamins(Vitamin kind) => vitamins[(int)kind];

	/// <summary>Sixths consumed from this move slot's cooldown.</summary>
	public int CastCut(int slot) => castCuts[slot];

	/// <summary>Whether anything consumed sits on this monster.</summary>
	public bool HasBoosts => vitamins.Any(count => count > 0) || castCuts.Any(cut => cut > 0);

	internal void AddVitamin(Vitamin kind) => vitamins[(int)kind]++;

	// Adds herd permille, never negative, up to the cap of 200.
	internal void AddHerd(int permille) => HerdPermille = Math.Min(200, HerdPermille + Math.Max(0, permille));

	/// <summary>A save row's value, clamped to 0-200.</summary>
	internal void RestoreHerd(int permille) => HerdPermille = Math.Clamp(permille, 0, 200);

	/// <summary>A berry cut its slot by this many sixths.</summary>
	internal void AddCastCut(int slot, int sixths) => castCuts[slot] += sixths;

	/// <summary>Reads the saved boost rows: spent counts verbatim, with the defensive clamps:
	/// no negative counts, no berries on an empty slot, at most three sixths per slot. Slots
	/// past the save are zero.</summary>
	internal void RestoreBoosts(
		IReadOnlyDictionary<Vitamin, int> savedVitamins,
		IReadOnlyList<int> savedCastCuts)
	{
		Array.Clear(vitamins);
		foreach (var (kind, count) in savedVitamins) vitamins[(int)kind] = Math.Max(count, 0);
		castCuts = new int[4];
		for (var slot = 0; slot < 4 && slot < savedCastCuts.Count; slot++)
		{
			// Cuts on an empty move slot are dropped, so a berry cannot sit on a missing move.
			if (Moves[slot] is null) continue;
			castCuts[slot] = Math.Clamp(savedCastCuts[slot], 0, BoostRules.MaxCastCut);
		}
	}

	/// <summary>Reads a saved row without granting anything it did not earn.</summary>
	internal void Restore(int level, int xp, IEnumerable<string> waiting, bool hasNewMoves)
	{
		Level = Math.Max(1, level);
		Xp = Math.Max(0, xp);
		available.Clear();
		// Duplicates are dropped and only the first four kept, so the list never exceeds
		// MaxAvailable.
		available.AddRange(waiting.Distinct(StringComparer.Ordinal).Take(MaxAvailable));
		HasNewMoves = hasNewMoves;
	}

	/// <summary>Gives one drawn move, replacing the oldest when the list is full.</summary>
	internal string? Offer(string spellId)
	{
		string? replaced = null;
		// The list is filled oldest first, so index 0 is the oldest and is the one returned as
		// forgotten.
		if (available.Count == MaxAvailable)
		{
			replaced = available[0];
			available.RemoveAt(0);
		}
		available.Add(spellId);
		HasNewMoves = true;
		return replaced;
	}

	/// <summary>Learning adopts a waiting move into a slot; the slot's berry cut starts
	/// fresh.</summary>
	internal void Learn(string spellId, int slot)
	{
		// Remove ignores a move not waiting, so learning still fills the slot.
		available.Remove(spellId);
		Moves = Moves.With(slot, spellId);
		// The new move starts with no cooldown cut, whatever the old move had.
		castCuts[slot] = 0;
	}

	/// <summary>Tutored learning: fresh, like <see cref="Learn"/>.</summary>
	internal void Teach(string spellId, int slot)
	{
		available.Remove(spellId);
		Moves = Moves.With(slot, spellId);
		castCuts[slot] = 0;
	}

	/// <summary>Swaps two move slots; each slot's berry cut travels with its move.</summary>
	internal void SwapMoves(int a, int b)
	{
		Moves = Moves.Swap(a, b);
		(castCuts[a], castCuts[b]) = (castCuts[b], castCuts[a]);
	}

	internal int AddXp(int amount, Progression progression)
	{
		// Negative amounts are not rejected and can drive Xp below zero.
		Xp += amount;
		var gained = 0;
		// XpToNext is read again each level, so one large gain can cross several levels; it must
		// stay positive or this never ends.
		while (Xp >= progression.XpToNext(Level))
		{
			Xp -= progression.XpToNext(Level);
			Level++;
			gained++;
		}
		return gained;
	}
}
