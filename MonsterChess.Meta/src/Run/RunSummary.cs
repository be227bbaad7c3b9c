using System.Globalization;
using MonsterChess.Content;

namespace MonsterChess.Meta.Run;

/// <summary>
/// Read-only projections of a <see cref="RoguelikeRun"/> for the interface to display: how far the
/// run is, its team order and its elapsed clock.
/// </summary>
public static class RunSummary
{
    /// <summary>Where the run is, in words, with the run's own vocabulary: act and floor.</summary>
    public static string Progress(RoguelikeRun run)
    {
        // A run with no current node reports floor 0 rather than failing.
        int floor = run.CurrentNode?.Floor ?? 0;
        return $"Fell in act {run.Act}, floor {floor} of {run.Map.BossFloor}";
    }

    /// <summary>
    /// The party in its board order — the front of the line first — then the reserves. Ownership
    /// order is the recruit roll's and means nothing to the player, who placed their team; the
    /// team screen lists it the way they left it.
    /// </summary>
    public static IReadOnlyList<OwnedMonster> Team(Party party)
    {
        // Board cells sort row first, then column, so the front row leads; benched ids follow, and
        // Distinct keeps a monster that is both placed and benched at its board position.
        var order = party.Board
            .OrderBy(e => e.Key.Row).ThenBy(e => e.Key.Column).Select(e => e.Value)
            .Concat(party.Bench.OfType<int>())
            .Distinct().ToList();
        // Monsters on neither the board nor the bench sort last, keeping their ownership order
        // among themselves because OrderBy is stable.
        return party.Monsters.OrderBy(m => order.IndexOf(m.Id) is var i && i >= 0 ? i : int.MaxValue).ToList();
    }

    /// <summary>Seconds as hh:mm:ss, dropping the hours when the run is under an hour.</summary>
    public static string Clock(int seconds)
    {
        // Negative input shows as 0:00.
        seconds = Math.Max(0, seconds);
        // For example 3725 seconds gives 1 hour, 2 minutes and 5 seconds, shown as 1:02:05; 125
        // seconds shows as 2:05.
        int hours = seconds / 3600, minutes = (seconds / 60) % 60, secs = seconds % 60;
        return hours > 0
            ? string.Create(CultureInfo.InvariantCulture, $"{hours}:{minutes:00}:{secs:00}")
            : string.Create(CultureInfo.InvariantCulture, $"{minutes}:{secs:00}");
    }
}
