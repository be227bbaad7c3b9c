namespace MonsterChess.Meta;

/// <summary>Inventory arrangement: the grid order as last arranged, folded against what is
/// actually owned — items no longer owned, and repeats, leave a gap; new ones fill the first
/// gap, else append, in present order; trailing gaps are trimmed. The fold is pure so the
/// view reads the same order it draws.</summary>
public static class InventoryLayout
{
	public const int MaxSlots = 200;

	public static List<string> Arrange(IReadOnlyList<string?> saved, IReadOnlyList<string> present)
	{
		var alive = new HashSet<string>(present, StringComparer.Ordinal);
		var kept = new HashSet<string>(StringComparer.Ordinal);
		var grid = new List<string?>(saved.Count);
		foreach (var id in saved)
			grid.Add(id is not null && alive.Contains(id) && kept.Add(id) ? id : null);
		// kept.Add doubles as a filter: present items already placed are skipped, and repeats in
		// present land only once.
		foreach (var id in present.Where(kept.Add))
		{
			// Arranged old owned things keep their place and the nulls among them fill
			// first; a new catch takes the first null, else appends.
			var at = grid.IndexOf(null);
			if (at < 0) grid.Add(id);
			else grid[at] = id;
		}
		Trim(grid);
		// Trimming leaves no trailing null, but gaps inside the grid can still be null despite the
		// non-null return type.
		return grid!;
	}

	internal static void Trim(List<string?> grid)
	{
		while (grid.Count > 0 && grid[^1] is null) grid.RemoveAt(grid.Count - 1);
	}
}
