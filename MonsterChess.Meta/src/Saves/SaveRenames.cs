namespace MonsterChess.Meta.Saves;

/// <summary>
/// Retired content ids mapped to their current ids, so that a save written by an older build
/// resumes with what the current content calls the same thing.
/// </summary>
public static class SaveRenames
{
	/// <summary>Retired species id => current species id.</summary>
	public static readonly System.Collections.Generic.IReadOnlyDictionary<int, int> Species =
		new System.Collections.Generic.Dictionary<int, int>();

	/// <summary>Retired move id => current move id.</summary>
	public static readonly System.Collections.Generic.IReadOnlyDictionary<string, string> Moves =
		new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);

	/// <summary>Retired TM id => current TM id.</summary>
	public static readonly System.Collections.Generic.IReadOnlyDictionary<string, string> Tms =
		new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);

	/// <summary>Retired amulet id => current amulet id.</summary>
	public static readonly System.Collections.Generic.IReadOnlyDictionary<string, string> Amulets =
		new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);

	/// <summary>Retired event id => current event id.</summary>
	public static readonly
		System.Collections.Generic.IReadOnlyDictionary<string, string> Events =
		new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal)
		{
			["lost_pidgey"] = "lost_pokemon",
		};
}
