namespace MonsterChess.Meta;

/// <summary>Outcome of one intent from the view: done, or refused with a reason. Layers decide
/// what counts as a refusal and what the reason says; views only read the flag.</summary>
public readonly record struct IntentResult(bool Ok, string? Reason)
{
	public static IntentResult Done { get; } = new(true, null);
	public static IntentResult Refused(string reason) => new(false, reason);

	/// <summary>Runs an intent up to <paramref name="times"/> times, stopping at the first
	/// refusal, and returns how many went through. A refusal on the <i>first</i> try is
	/// returned as is; a refusal after some successes ends the run quietly with
	/// <see cref="Done"/>.</summary>
	public static (int Done, IntentResult Result) Repeat(Func<IntentResult> one, int times)
	{
		for (var count = 0; count < times; count++)
		{
			var result = one();
			// A refusal after at least one success is swallowed; callers read the count to know it
			// stopped early.
			if (!result.Ok) return (count, count == 0 ? result : Done);
		}
		// With times zero or less the intent never runs and this reports zero done.
		return (times, Done);
	}
}
