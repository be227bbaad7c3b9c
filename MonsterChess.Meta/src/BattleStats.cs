using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta;

/// <summary>What one monster did in the replay, read off the event stream.</summary>
public sealed record FighterStats(
    int MonsterId,
    string SpeciesId,
    int Physical,
    int Special,
    int Received)
{
    public int Dealt => Physical + Special;
}

/// <summary>
/// The combat records the replay puts on a card, read off the same log the scene plays
/// back. Damage a unit does to its own side is not counted as dealt.
/// </summary>
public static class BattleStats
{
    /// <param name="upToTick">Events after this tick are ignored, so the totals can follow the replay as it plays.</param>
    public static IReadOnlyList<FighterStats> From(
        IReadOnlyList<BattleEvent> events,
        PreparedBattle battle,
        int upToTick = int.MaxValue)
    {
        Dictionary<int, string> species = [];
        Dictionary<int, Team> teams = [];
        Dictionary<int, int> physical = [];
        Dictionary<int, int> special = [];
        Dictionary<int, int> received = [];

        foreach (BattleEvent raw in events)
        {
            // Stops at the first later tick, which relies on the log being in tick order.
            if (raw.Tick > upToTick)
                break;

            switch (raw)
            {
                case UnitSpawned spawned:
                    species[spawned.UnitId] = spawned.SpeciesId;
                    teams[spawned.UnitId] = spawned.Team;
                    break;

                // The card shows the latest species, so a transformed unit is listed under its new
                // form.
                case UnitTransformed changed:
                    species[changed.UnitId] = changed.SpeciesId;
                    break;

                case DamageDealt damage:
                    // Received counts every hit, including damage from the unit's own side.
                    Add(received, damage.TargetId, damage.Removed);

                    // Units with no spawn event count as the default team, so a source or target
                    // seen only in damage may be compared against that default. Negative source
                    // ids add to received but to no dealer.
                    if (damage.SourceId >= 0 && teams.GetValueOrDefault(damage.SourceId) != teams.GetValueOrDefault(damage.TargetId))
                        Add(damage.Special ? special : physical, damage.SourceId, damage.Removed);
                    break;
            }
        }

        // Only spawned units are listed, and only player units whose id falls inside the monster
        // map; a unit with no damage still appears with zeros.
        return species.Keys
            .Where(unit => teams[unit] == Team.A && unit < battle.MonsterIdByUnitId.Count)
            .Select(unit => (unit, stats: new FighterStats(
                battle.MonsterIdByUnitId[unit],
                species[unit],
                physical.GetValueOrDefault(unit),
                special.GetValueOrDefault(unit),
                received.GetValueOrDefault(unit))))
            .OrderByDescending(entry => entry.stats.Dealt)
            .ThenBy(entry => entry.unit)
            .Select(entry => entry.stats)
            .ToArray();
    }

    private static void Add(Dictionary<int, int> totals, int unit, int amount) =>
        totals[unit] = totals.GetValueOrDefault(unit) + amount;
}
