using MonsterChess.Content;

namespace MonsterChess.Meta;

/// <summary>The player's words about a drafting report: each learned move in full, each
/// forgotten move in full, then one closing line for the new moves left unplaced.</summary>
public static class LearnText
{
	public static IReadOnlyList<string> News(IReadOnlyList<DraftNews> news, Party party)
	{
		var lines = new List<string>();
		// Entries for monsters no longer in the party are skipped.
		var kept = news.Where(n => party.Find(n.MonsterId) is not null).ToArray();
		foreach (var entry in kept.Where(n => n.LearnedSlot is not null))
			lines.Add(Name(party, entry.MonsterId) + " learned " + party.Catalog.Spells[entry.Drawn].Name);
		// A forgotten move is reported whether or not the drawn move was placed.
		foreach (var entry in kept.Where(n => n.Forgotten is not null))
			lines.Add(Name(party, entry.MonsterId) + " forgot " + party.Catalog.Spells[entry.Forgotten!].Name + " to make room.");
		// From here on only unplaced entries remain.
		kept = kept.Where(n => n.LearnedSlot is null).ToArray();
		// One closing line per report: named when a single monster waits, counted when several do.
		var unplaced = kept.Select(n => n.MonsterId).Distinct().ToArray();
		if (unplaced.Length == 1) lines.Add(Name(party, unplaced[0]) + " has a move to learn");
		else if (unplaced.Length > 1) lines.Add($"{unplaced.Length} monsters have moves to learn");
		return lines;
	}

	private static string Name(Party party, int monsterId)
		=> party.Catalog.ById(party.Find(monsterId).SpeciesId).Name;
}
