using MonsterChess.Content;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta;

/// <summary>Ditto, when fielded: becomes the nearest opposing non-Ditto monster for the whole
/// battle.</summary>
public static class DittoTransform
{
	// Only the Ditto species itself transforms.
	public static bool IsDitto(UnitSpec spec) => spec.SpeciesId == "ditto";

	/// <summary>The nearest opposing non-Ditto monster lends its shape. Equal distance goes to
	/// the earlier placement in the list, so the pick is deterministic.</summary>
	/// <param name="column"/><param name="row">The Ditto's engine cell; converted here with
	/// <c>FromOffset(column, 7 - row)</c> for the distance test.</param>
	public static int? TargetIndex(int column, int row, IReadOnlyList<UnitPlacement> other)
	{
		// The row is flipped only for the Ditto; opposing placements are converted as stored, so
		// both ends land in the same engine frame.
		var from = BoardGeometry.FromOffset(column, 7 - row);
		int? best = null;
		var bestDistance = int.MaxValue;
		for (var i = 0; i < other.Count; i++)
		{
			// Skipping Dittos means two Dittos never copy each other; a side of only Dittos yields
			// null.
			if (IsDitto(other[i].Spec)) continue;
			var distance = Hex.Distance(from, BoardGeometry.FromOffset(other[i].Column, other[i].Row));
			// Strict less-than keeps the earliest placement on a tie.
			if (distance < bestDistance)
			{
				best = i;
				bestDistance = distance;
			}
		}
		return best;
	}

	/// <summary>Stamps each side's Dittos with the opponent's nearest non-Ditto monster. Run
	/// after placements are settled — the battle only ever sees what the built
	/// <see cref="BattleSetup"/> contains. Without any Ditto the setup is returned unchanged.
	/// 
	/// Copies are built here: <paramref name="amulets"/> lists what the left side is wearing,
	/// applied to its copies; <paramref name="vigorPermille"/> is that side's Vigor, forwarded
	/// with them. The right side's copies wear nothing and get <paramref name="enemyCopyStats"/>
	/// instead. A copy's level comes from its own side's levels. A Ditto with no monster to
	/// copy keeps its shape but loses its moves.</summary>
	/// <param name="catalog">Resolves the copied species and builds the copy with the source's
	/// moves.</param>
	public static BattleSetup Resolve(
		BattleSetup setup,
		SpeciesCatalog catalog,
		IReadOnlyList<int> teamALevels,
		int teamBLevel,
		IReadOnlyList<OwnedAmulet>? amulets,
		Func<UnitStats, UnitStats>? enemyCopyStats = null,
		int vigorPermille = 0)
	{
		// Checking both sides first means a setup without Dittos comes back as the same instance.
		if (!setup.TeamA.Concat(setup.TeamB).Any(p => IsDitto(p.Spec))) return setup;
		return setup with
		{
			TeamA = ResolveSide(setup.TeamA, setup.TeamB, catalog, i => teamALevels[i], amulets, vigorPermille),
			TeamB = ResolveSide(setup.TeamB, setup.TeamA, catalog, _ => teamBLevel, null, 0, enemyCopyStats),
		};
	}

	/// <param name="owned">Owned gear to apply to the copy; null leaves it bare
	/// (the enemy never wears any).</param>
	/// <param name="vigor">This side's Vigor, forwarded to the amulet effects.</param>
	/// <param name="copyStats">The copy's stat policy, applied after the copy is built
	/// and any amulets are applied. Null keeps the copy's own stats.</param>
	private static IReadOnlyList<UnitPlacement> ResolveSide(
		IReadOnlyList<UnitPlacement> own,
		IReadOnlyList<UnitPlacement> other,
		SpeciesCatalog catalog,
		Func<int, int> level,
		IReadOnlyList<OwnedAmulet>? owned,
		int vigor,
		Func<UnitStats, UnitStats>? copyStats = null)
	{
		if (!own.Any(p => IsDitto(p.Spec))) return own;
		var result = new UnitPlacement[own.Count];
		for (var i = 0; i < own.Count; i++)
		{
			var placement = own[i];
			if (!IsDitto(placement.Spec)) { result[i] = placement; continue; }
			var target = TargetIndex(placement.Column, placement.Row, other);
			// No target: the Ditto keeps its own species but fields with no moves.
			if (target is null) { result[i] = placement with { Spec = placement.Spec with { Moves = null } }; continue; }
			var source = other[target.Value];
			var sourceSpec = source.Spec;
			// A source with null or empty moves gives the copy MoveSet.None rather than an empty
			// set.
			var moveIds = sourceSpec.Moves is { Count: > 0 } moves
				? moves.Select(m => m.Id).ToArray()
				: Array.Empty<string>();
			var moveSet = moveIds.Length > 0 ? new MoveSet(moveIds) : MoveSet.None;
			// The level is looked up by the Ditto's own index, so the left side's level list must
			// line up with its placements.
			var copyAt = level(i);
			var copy = catalog.TransformCopy(catalog.BySimId(sourceSpec.SpeciesId), moveSet, copyAt);
			if (owned is not null) copy = AmuletEffects.Apply(copy, owned, vigor);
			// Applied last, so the stat policy sees the stats after any amulets.
			if (copyStats is not null) copy = copy with { Stats = copyStats(copy.Stats) };
			result[i] = placement with
			{
				Spec = placement.Spec with { TransformInto = copy },
			};
		}
		return result;
	}
}
