namespace MonsterChess.Meta.Modes.Capture;

/// <summary>
/// The player's kept catches across every run: how often each species was caught, and which are
/// unlocked for a start from the PC Box.
/// </summary>
public sealed class Deposit
{
    private readonly IReadOnlySet<int> mythicals;

    /// <param name="counts">Catches ever, by species.</param>
    /// <param name="mythicals">The Mythical species (tier 7), which unlock sooner.</param>
    public Deposit(IReadOnlyDictionary<int, int> counts, IReadOnlySet<int> mythicals)
    {
        Counts = counts;
        this.mythicals = mythicals;
    }

    /// <summary>Catches ever, by species.</summary>
    public IReadOnlyDictionary<int, int> Counts { get; }

    /// <summary>How often a species was caught; 0 for one never caught.</summary>
    public int Caught(int speciesId) => Counts.GetValueOrDefault(speciesId);

    /// <summary>
    /// A species is unlocked at <see cref="CaptureRules.DepositUnlockCatches"/> catches, a Mythical at
    /// <see cref="CaptureRules.DepositMythicalUnlockCatches"/>.
    /// </summary>
    public bool Unlocked(int speciesId) => Caught(speciesId) >= (mythicals.Contains(speciesId)
        ? CaptureRules.DepositMythicalUnlockCatches
        : CaptureRules.DepositUnlockCatches);
}
