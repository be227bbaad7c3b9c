namespace MonsterChess.Meta.Achievements;

/// <summary>One named count's change. <paramref name="Op"/> says whether the count adds to what it was
/// or keeps the higher of the two — the two things the events claim.</summary>
public readonly record struct AchievementChange(string Counter, AchievementOp Op, long Value);

/// <summary>The changes an event claims, as a plan rather than a write: the ledger applies a plan
/// whole or not at all. The builder mirrors <c>MonsterBuilder</c>'s trick — each method returns the
/// plan it changed, so an event reads as the list of things that happen.</summary>
public sealed class AchievementDelta
{
    /// <summary>
    /// A fresh plan on every read, so a chain that starts from Empty never shares its list with
    /// another event.
    /// </summary>
    public static AchievementDelta Empty => new();

    private readonly List<AchievementChange> changes = [];

    public IReadOnlyList<AchievementChange> Changes => changes;

    /// <summary>Add to a count. A zero add is no change at all, so it claims nothing.</summary>
    public AchievementDelta Add(string counter, long value = 1)
    {
        // Negative values are dropped along with zero, so an Add can never lower a count.
        if (value > 0)
        {
            changes.Add(new AchievementChange(counter, AchievementOp.Add, value));
        }

        return this;
    }

    /// <summary>Keep the higher of a count and <paramref name="value"/> — the records and the gold.</summary>
    public AchievementDelta Best(string counter, long value)
    {
        // Unlike Add, every value is kept, zero and negative included; under Best a lower value
        // simply loses.
        changes.Add(new AchievementChange(counter, AchievementOp.Best, value));
        return this;
    }

    /// <summary>
    /// Builds a new plan: this plan's changes first, then the other's. Neither input is changed.
    /// </summary>
    public AchievementDelta Concat(AchievementDelta other)
    {
        var merged = new AchievementDelta();
        merged.changes.AddRange(changes);
        merged.changes.AddRange(other.changes);
        return merged;
    }
}
