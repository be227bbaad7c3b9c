/*
 * Turns the party's board into a battle setup and, after the fight, hands out experience. TryBuild
 * reads the board sorted by row and then column, builds each monster's unit through UnitSpecFor,
 * and keeps the monster id for each placement index in a PreparedBattle before
 * DittoTransform.Resolve adjusts the setup. Apply uses that same id list to pay the board
 * monsters, then walks the bench slots. Both paths go through Award, which collects LevelUp
 * records, and Merge sums two such lists by monster id.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta;

public sealed record PreparedBattle(
    BattleSetup Setup,
    IReadOnlyList<int> MonsterIdByUnitId
);

public sealed record LevelUp(
    int MonsterId,
    int LevelsGained
);

public static class PartyBattle
{
    public static PreparedBattle? TryBuild(Party party, IReadOnlyList<UnitPlacement> enemy, ulong seed,
        out IntentResult result, IReadOnlyList<OwnedAmulet>? amulets = null, UnitSpec? reinforcement = null, int enemyLevel = 1,
        Func<UnitStats, UnitStats>? enemyCopyStats = null)
    {
        // With an empty board nothing is built. The method returns null and puts the refusal in
        // result.
        if (party.Board.Count == 0)
        {
            result = IntentResult.Refused(Party.EmptyBoardReason);
            return null;
        }

        // Sorting fixes the unit order, so index i of ownPlacements, monsterIdByUnitId and
        // ownLevels always describes the same monster.
        var entries = party.Board.OrderBy(entry => entry.Key.Row).ThenBy(entry => entry.Key.Column).ToArray();
        var ownPlacements = new UnitPlacement[entries.Length];
        var monsterIdByUnitId = new int[entries.Length];
        var ownLevels = new int[entries.Length];
        for (var i = 0; i < entries.Length; i++)
        {
            var (cell, monsterId) = entries[i];
            var owned = party.Find(monsterId)!;
            ownPlacements[i] = new UnitPlacement(UnitSpecFor(party, owned, amulets), cell.Column, cell.Row);
            monsterIdByUnitId[i] = monsterId;
            ownLevels[i] = owned.Level;
        }
        result = IntentResult.Done;
        var setup = new BattleSetup(
            ownPlacements,
            enemy,
            seed,
            reinforcement);
        // Vigor is passed only when amulets were supplied; otherwise it is 0.
        setup = DittoTransform.Resolve(setup, party.Catalog, ownLevels, enemyLevel, amulets,
            enemyCopyStats, amulets is null ? 0 : party.VigorPermille);
        return new PreparedBattle(setup, monsterIdByUnitId);
    }

    public static UnitSpec UnitSpecFor(Party party, OwnedMonster monster, IReadOnlyList<OwnedAmulet>? amulets = null)
    {
        var species = party.Catalog.ById(monster.SpeciesId);
        var spec = party.Catalog.ToUnitSpec(species, monster.Level, monster.Moves);
        // The stats are layered in a fixed order: amulets (only if given), boosts, giant, then
        // shiny.
        spec = amulets is null ? spec : AmuletEffects.Apply(spec, amulets, party.VigorPermille);
        spec = BoostEffects.Apply(spec, monster);
        spec = spec with { Stats = RunRules.GiantStats(spec.Stats, monster.Giant) };
        // Shiny monsters get ShinyBoost first, and OwnedShinyStats is then applied to that result.
        return monster.Shiny
            ? spec with { Stats = RunRules.OwnedShinyStats(ShinyBoost.Apply(spec.Stats, party.Catalog, party.Tiers, monster.SpeciesId)) }
            : spec;
    }

    public static IReadOnlyList<LevelUp> Apply(Party party, PreparedBattle prepared, BattleResult result,
        NodeKind kind, int extraXp = 0)
    {
        var progression = party.Progression;
        var won = result.Winner == Team.A;
        var elite = kind is NodeKind.Elite or NodeKind.Mimic;
        // OfType drops ids the party no longer holds, so those monsters add nothing to the
        // average.
        var ownLevels = prepared.MonsterIdByUnitId.Select(party.Find).OfType<OwnedMonster>().Select(m => m.Level).ToArray();
        // The average is an integer and truncates. For example, levels 3, 4 and 4 sum to 11, and
        // 11 / 3 gives 3. An empty list gives 0.
        var boardAverage = ownLevels.Length == 0 ? 0 : ownLevels.Sum() / ownLevels.Length;
        // With the standard values, an elite or Mimic win gives 2 + 3 = 5, a regular win gives 3
        // and a loss gives 2, each plus extraXp.
        var xp = progression.XpPerBattle + (won ? elite ? progression.EliteXpWinBonus : progression.XpWinBonus : 0) + extraXp;

        var gained = new List<LevelUp>();
        foreach (var monsterId in prepared.MonsterIdByUnitId)
        {
            Award(party, monsterId, xp, gained);
        }

        for (var slot = 0; slot < party.Bench.Count; slot++)
        {
            // Empty bench slots are skipped. Each filled slot adds extraXp on top of its BenchXp.
            if (party.Bench[slot] is { } monsterId)
            {
                var benchXp = progression.BenchXp(slot, party.Find(monsterId)!.Level, boardAverage, won, elite);
                Award(party, monsterId, benchXp + extraXp, gained);
            }
        }
        return gained;
    }

    /// <summary>Gives everyone not skipped XP by hand.</summary>
    public static IReadOnlyList<LevelUp> AwardAll(Party party, int amount, IReadOnlySet<int> skip)
    {
        var gained = new List<LevelUp>();
        // Ids in skip get nothing. The remaining ids are copied into an array before any award is
        // made.
        foreach (var monster in party.Monsters.Select(m => m.Id).Where(id => !skip.Contains(id)).ToArray())
        {
            Award(party, monster, amount, gained);
        }
        return gained;
    }

    public static IReadOnlyList<LevelUp> Merge(IReadOnlyList<LevelUp> first, IReadOnlyList<LevelUp> second)
    {
        if (second.Count == 0)
        {
            // When second is empty, first itself is returned.
            return first;
        }
        var merged = first.ToList();
        foreach (var add in second)
        {
            // A matching id has its levels added to the existing entry, and a new id is appended,
            // so the order of first is kept.
            var i = merged.FindIndex(m => m.MonsterId == add.MonsterId);
            if (i < 0)
            {
                merged.Add(add);
            }
            else
            {
                merged[i] = merged[i] with { LevelsGained = merged[i].LevelsGained + add.LevelsGained };
            }
        }
        return merged;
    }

    private static void Award(Party party, int monsterId, int amount, List<LevelUp> levelUps)
    {
        // Ids missing from the party are skipped. Only a positive gain produces a LevelUp entry.
        if (party.Find(monsterId) is null) return;
        var gained = party.AwardXp(monsterId, amount);
        if (gained > 0)
        {
            levelUps.Add(new LevelUp(monsterId, gained));
        }
    }
}
