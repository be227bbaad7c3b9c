namespace MonsterChess.Meta;

/// <summary>One monster's draft outcome: the spell it drew, the spell it forgot to make room,
/// if any, and the slot the drawn spell was learned into, if it was placed. Spells are
/// identified by id.</summary>
public sealed record DraftNews(
	int MonsterId,
	string Drawn,
	string? Forgotten,
	int? LearnedSlot = null);
