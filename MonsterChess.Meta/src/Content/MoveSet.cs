namespace MonsterChess.Content;

/// <summary>
/// A monster's four move slots, each a spell id or empty. Immutable; two sets are equal when every
/// slot holds the same id.
/// </summary>
public sealed class MoveSet : IEquatable<MoveSet>
{
    private const int Slots = 4;
    private readonly string?[] slots = new string?[Slots];

    /// <summary>The ids fill the slots in order; fewer than four leave the rest empty.</summary>
    public MoveSet(params string?[] ids) => ids.CopyTo(slots, 0);

    public static MoveSet None { get; } = new();

    /// <summary>The id in a slot 0–3, or null when it is empty.</summary>
    public string? this[int slot] => slots[slot];

    /// <summary>The filled slots' ids, in slot order.</summary>
    public IEnumerable<string> Known => slots.OfType<string>();

    public bool Knows(string id) => Array.IndexOf(slots, id) >= 0;

    /// <summary>A copy with the slot holding <paramref name="id"/>.</summary>
    public MoveSet With(int slot, string id)
    {
        var copy = (string?[])slots.Clone();
        copy[slot] = id;
        return new MoveSet(copy);
    }

    /// <summary>A copy with slots <paramref name="a"/> and <paramref name="b"/> traded.</summary>
    public MoveSet Swap(int a, int b)
    {
        var copy = (string?[])slots.Clone();
        (copy[a], copy[b]) = (copy[b], copy[a]);
        return new MoveSet(copy);
    }

    public bool Equals(MoveSet? other) => other is not null && slots.SequenceEqual(other.slots);

    public override bool Equals(object? obj) => Equals(obj as MoveSet);

    public override int GetHashCode() => HashCode.Combine(slots[0], slots[1], slots[2], slots[3]);

    /// <summary>The four slots in order, an empty one as "-", e.g. "tackle, -, -, -".</summary>
    public override string ToString() => string.Join(", ", slots.Select(id => id ?? "-"));
}
