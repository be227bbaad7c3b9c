using MonsterChess.Meta.Run;

namespace MonsterChess.Meta.Saves;

/// <summary>One recorded Intent call: its name and its already-encoded arguments.</summary>
public sealed record JournalEntry(string Name, IReadOnlyList<string> Args);

/// <summary>
/// The record side of a journaled run: every top-level call is logged in commit order with its
/// encoded arguments. Calls made while another one is running stay unrecorded.
/// </summary>
public sealed class RunJournal
{
    public IReadOnlyList<JournalEntry> Entries => entries;
    public event Action<JournalEntry>? Recorded;

    internal IntentResult Intent(string name, Func<IntentResult> body, params object[] args) =>
        Run(name, body, r => r.Ok, args);

    internal T Call<T>(string name, Func<T> body, params object[] args) =>
        Run(name, body, _ => true, args);

    internal void Call(string name, Action body, params object[] args) =>
        Run(name, () => { body(); return true; }, _ => true, args);

    // `succeeded` decides whether a returned result is banked; a body that throws banks nothing.
    private T Run<T>(string name, Func<T> body, Func<T, bool> succeeded, object[] args)
    {
        // Arguments are encoded before the body runs, so the entry holds their values at call
        // time, and nested calls encode nothing.
        string[]? encoded = depth == 0 ? args.Select(JournalArgs.Encode).ToArray() : null;
        ++depth;
        T result;
        // The finally restores depth even when the body throws, so a failed call cannot leave
        // later top-level calls treated as nested.
        try { result = body(); }
        finally { --depth; }
        // An entry is added only after the body has returned and succeeded, so the order of
        // entries is the order in which calls committed; for Intent a result with Ok false is not
        // recorded.
        if (encoded is not null && succeeded(result))
        {
            JournalEntry entry = new(name, encoded);
            entries.Add(entry);
            // Subscribers run after the entry is already in Entries, and an exception they throw
            // reaches the caller, who loses the result.
            Recorded?.Invoke(entry);
        }
        return result;
    }

    private int depth;
    private readonly List<JournalEntry> entries = [];
}
