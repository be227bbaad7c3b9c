using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Run;

namespace MonsterChess.Meta.Bots;

/// <summary>
/// The bots' way of making intents: a refusal the bot did not expect is a fault, and the rest are
/// the chores every screen shares.
/// </summary>
public static class BotIntent
{
    /// <summary>Throws when the intent was refused; <paramref name="what"/> names it in the message.</summary>
    public static void Require(IntentResult result, string what)
    {
        if (!result.Ok)
            throw new InvalidOperationException($"The bot could not {what}: {result.Reason}");
    }

    /// <summary>Picks up the items on every hex of the board; a hex the run refuses is left as it is.</summary>
    public static void CollectAll(RoguelikeRun run)
    {
        // The hexes are copied first, since every pick-up removes items from the list.
        foreach (var at in run.BoardItems.Select(item => item.At).Distinct().ToArray())
            run.Collect(at);
    }

    /// <summary>Spends every held Vitamin, Ether and Rare Candy on the best-ranked monster that takes it.</summary>
    public static void UseBoosts(RoguelikeRun run)
    {
        var party = run.Party;
        foreach (var kind in Enum.GetValues<Vitamin>())
            while (party.VitaminsOf(kind) > 0
                   && MonsterValue.Ranked(party).FirstOrDefault(m => party.CanUseVitamin(m.Id, kind).Ok) is { } monster)
                Require(run.UseVitamin(monster.Id, kind), "use a vitamin");

        // Each slot takes cuts up to the full bar, so the ethers go to the best monster's moves first,
        // slot by slot, then to the next monster's.
        foreach (var kind in Enum.GetValues<EtherKind>())
            while (party.EthersOf(kind) > 0 && EtherTarget(party, kind) is (var id, var slot))
                Require(run.UseEther(id, kind, slot), "use an ether");

        while (party.RareCandies > 0
               && MonsterValue.Ranked(party).FirstOrDefault(m => party.CanUseRareCandy(m.Id).Ok) is { } candied)
            Require(run.UseRareCandy(candied.Id), "use a rare candy");
    }

    /// <summary>The first move slot, best-ranked monster first, that would take this ether; null when none would.</summary>
    private static (int MonsterId, int Slot)? EtherTarget(Party party, EtherKind kind)
    {
        foreach (var monster in MonsterValue.Ranked(party))
            for (var slot = 0; slot < 4; slot++)
                if (party.CanUseEther(monster.Id, kind, slot).Ok)
                    return (monster.Id, slot);
        return null;
    }
}
