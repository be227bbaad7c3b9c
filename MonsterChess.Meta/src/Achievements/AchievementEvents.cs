/*
 * Turns game reports into AchievementDelta values, which AchievementProgress.Apply later merges by
 * summing Add changes and keeping the larger value for Best changes. FromBattle replays the battle
 * event log once, in order, filling per-unit dictionaries keyed by unit id (team, HP, max HP,
 * tick-0 species, death and confusion ticks) and one-way flags. It then turns those into counters,
 * most of them 0 or 1 through Once. The rest of the From methods build small deltas from visitor
 * events, trades, sky visits, evolutions and play stats.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Achievements;

/// <summary>
/// The one translator between game reports and the achievement book. Reporters don't know
/// counters exist; the book doesn't know battles exist.
/// </summary>
public static class AchievementEvents
{
    /// <summary>The gambler is recognised only by their ID, never their display name.</summary>
    public const string GamblerId = "grinning_gambler";

    public const int StreakLength = 10;
    public const int LongStreakLength = 25;
    public const int RichGold = 100;
    public const int PharmacistSaves = 3;
    public const int SpecialistBoard = 3;
    public const int ArmyBoard = 10;
    public const int SpeedrunTicks = 300;
    public const int IronWillResists = 3;
    public const int CrowdControlTargets = 5;
    public const int SeeingDoubleShinies = 2;
    public const int GrowthSpurtGrowths = 2;
    public const int ShinyTeamShinies = 3;
    public const int PhotoFinishTicks = 2610;
    /// <summary>
    /// Compared with EffectivenessSixteenths, so 64 sixteenths is a 4x multiplier.
    /// </summary>
    private const int QuadEffective = 64;
    public const int ClutchPercent = 10;

    /// <param name="before">The encounter as it was presented, captured at start.</param>
    public static AchievementDelta FromBattle(
        BattleContext before, BattleReport report, BattleResult result, AfterBattle after)
    {
        // These three Best entries are recorded whatever the outcome, losses and draws included.
        AchievementDelta delta = new ();
        delta.Best(AchievementCounters.BestAct, before.Act);
        delta.Best(AchievementCounters.BestLevel, after.BestLevel);
        delta.Best(AchievementCounters.BestGold, after.Gold);

        // Ownership comes only from the spawn echo. No echo, no ownership: a unit the log
        // never introduces counts as the enemy's.
        Dictionary<int, Team> teams = [];
        // Both dictionaries track each unit's current and maximum HP as the log replays, so after
        // the loop they hold final values for the clutch check.
        Dictionary<int, int> maxByUnit = [], hpByUnit = [];
        int mine = 0, theirs = 0, mineStartLost = 0;
        HashSet<int> mineStart = [];
        // Flags are only ever raised with |=, so one qualifying event anywhere in the log is
        // enough and no later event clears it.
        bool mineHurt = false, mineLost = false, bossMissed = false, quadHit = false, mirror = false;
        bool overcharged = false, spread = false, reinforced = false;
        int growths = 0;

        Dictionary<int, string> startSpecies = [];
        HashSet<int> empowered = [];
        Dictionary<int, int> resists = [];
        Dictionary<int, int> confusedHurtAt = [], deathTick = [];

        // IsMine reads teams as it stands at that point in the replay, so an event about a unit
        // that comes before its spawn treats that unit as the enemy's.
        bool IsMine(int unitId) => teams.GetValueOrDefault(unitId, Team.B) == Team.A;

        foreach (BattleEvent e in result.Events)
        {
            switch (e)
            {
                case UnitSpawned s:
                    teams[s.UnitId] = s.Team;
                    // An enemy spawned after tick 0 counts as a reinforcement.
                    reinforced |= s.Tick > 0 && s.Team == Team.B;
                    if (s.Tick == 0)
                    {
                        startSpecies[s.UnitId] = s.SpeciesId;
                    }

                    // Only the tick-0 presentation is the prebattle count.
                    maxByUnit[s.UnitId] = s.MaxHp;
                    hpByUnit[s.UnitId] = s.MaxHp;
                    if (s.Tick == 0 && s.Team == Team.A)
                    {
                        mine++;
                        mineStart.Add(s.UnitId);
                    }
                    else if (s.Tick == 0)
                    {
                        theirs++;
                    }

                    break;
                case UnitTransformed t:
                    maxByUnit[t.UnitId] = t.MaxHp;
                    // Set when one of my units transforms into a species that SpeciesOf resolves
                    // and that is listed in before.Mythicals.
                    mirror |= IsMine(t.UnitId) && before.SpeciesOf(t.SpeciesId) is { } species
                              && before.Mythicals.Contains(species);
                    break;
                case UnitGrew g:
                    // Only enemy growths are counted; growths of my units add zero.
                    growths += IsMine(g.UnitId) ? 0 : 1;
                    maxByUnit[g.UnitId] = g.MaxHp;
                    hpByUnit[g.UnitId] = g.Hp;
                    break;
                case DamageDealt d:
                    hpByUnit[d.TargetId] = d.RemainingHp;
                    mineHurt |= d.Removed > 0 && IsMine(d.TargetId);
                    // The source must be one of mine with a non-negative id.
                    quadHit |= d.EffectivenessSixteenths >= QuadEffective
                                      && IsMine(d.SourceId)
                                      && d.SourceId >= 0;
                    // Remove runs on every damage event, so an empowered unit's flag is spent by
                    // its next hit whether or not that hit reaches 4x; only that first hit can set
                    // overcharged.
                    overcharged |= empowered.Remove(d.SourceId) && d.EffectivenessSixteenths >= QuadEffective;
                    break;
                case UnitHealed heal:
                    hpByUnit[heal.UnitId] = heal.RemainingHp;
                    break;
                case PotionUsed potion:
                    hpByUnit[potion.UnitId] = potion.RemainingHp;
                    break;
                case UnitDied died:
                    mineLost |= IsMine(died.UnitId);
                    mineStartLost += mineStart.Contains(died.UnitId) ? 1 : 0;
                    // A repeated death of the same id overwrites the earlier tick.
                    deathTick[died.UnitId] = died.Tick;
                    break;
                case UnitEmpowered up when IsMine(up.UnitId):
                    empowered.Add(up.UnitId);
                    break;
                case StatusResisted resisted when IsMine(resisted.UnitId):
                    resists[resisted.UnitId] =
                        resists.GetValueOrDefault(resisted.UnitId) + 1;
                    break;
                case StatusHurt { Condition: StatusCondition.Confusion } hurt:
                    // Only the latest confusion-hurt tick per unit is kept, and selfKnockout
                    // compares that tick with the death tick.
                    confusedHurtAt[hurt.UnitId] = hurt.Tick;
                    break;
                // Any miss by a caster that is not mine counts, but only in a Boss node.
                case SpellMissed miss when !IsMine(miss.CasterId) && before.Kind == NodeKind.Boss:
                    bossMissed = true;
                    break;
                case SpellTargets hit when IsMine(hit.CasterId):
                    // Only targets that are not mine count: a spell of mine listing five enemies
                    // and one ally meets the threshold of 5.
                    spread |= hit.UnitIds.Count(id => !IsMine(id)) >= CrowdControlTargets;
                    break;
            }
        }

        // A ditto of mine facing a board of nothing but dittos.
        bool ditto = startSpecies.Any(p => IsMine(p.Key) && p.Value == "ditto")
                     && startSpecies.Where(p => !IsMine(p.Key)).ToArray() is { Length: > 0 } rivals
                     && rivals.All(p => p.Value == "ditto");

        // An enemy that fell on the very tick its confusion hurt it.
        bool selfKnockout = deathTick.Any(d => !IsMine(d.Key)
                                            && confusedHurtAt.GetValueOrDefault(d.Key, -1) == d.Value);

        // Counters from here to the Win block are added for every outcome. Draws feed
        // MutualDestructions.
        delta.Add(AchievementCounters.MutualDestructions, Once(report.Outcome == BattleOutcome.Draw));
        delta.Add(AchievementCounters.MirrorMatches, Once(mirror));
        delta.Add(AchievementCounters.DittoStandoffs, Once(ditto));
        delta.Add(AchievementCounters.SelfKnockouts, Once(selfKnockout));
        delta.Add(AchievementCounters.PocketSand, Once(bossMissed));
        delta.Add(AchievementCounters.IronWills, Once(resists.Values.Any(n => n >= IronWillResists)));
        delta.Add(AchievementCounters.OverchargedHits, Once(overcharged));
        delta.Add(AchievementCounters.CrowdControl, Once(spread));
        delta.Add(AchievementCounters.MythicalStarts, Once(before.Depth == 1 && before.PartyHasMythical));
        delta.Add(AchievementCounters.QuadHits, Once(quadHit));
        // This adds the number of potion saves, not 0 or 1. With 3 or more, PharmacistBattles also
        // gets one.
        delta.Add(AchievementCounters.PotionSaves, report.PotionSaves.Count);
        delta.Add(AchievementCounters.PharmacistBattles, Once(report.PotionSaves.Count >= PharmacistSaves));
        delta.Add(AchievementCounters.RichMoments, Once(after.Gold >= RichGold));

        if (report.Outcome is BattleOutcome.Win)
        {
            bool boss = before.Kind == NodeKind.Boss;
            int[] survivors = result.SurvivingUnitIds.Where(IsMine).ToArray();
            // Needs exactly one surviving unit of mine, below 10% of its max HP. With max 200, HP
            // 19 gives 1900 < 2000 and counts; HP 20 gives 2000 < 2000 and does not.
            bool clutch = survivors.Length == 1
                          && hpByUnit.ContainsKey(survivors[0])
                          && hpByUnit[survivors[0]] * 100 < maxByUnit[survivors[0]] * ClutchPercent;

            delta.Add(AchievementCounters.Wins, 1);
            delta.Add(AchievementCounters.BossesBeaten, Once(boss));
            // mineLost covers every unit of mine that died, including ones spawned after tick 0.
            delta.Add(AchievementCounters.FlawlessWins, Once(!mineLost));
            delta.Add(AchievementCounters.FlawlessBosses, Once(!mineLost && boss));
            delta.Add(AchievementCounters.SoloWins, Once(mine == 1));
            // mine and theirs count only tick-0 spawns.
            delta.Add(AchievementCounters.UnderdogWins, Once(mine < theirs));
            delta.Add(AchievementCounters.GiantWins, Once(before.Enemies.Any(u => u.Giant != GiantSize.None)));
            delta.Add(AchievementCounters.ClutchWins, Once(clutch));
            // Equality means only the win that brings the streak to exactly 10 counts; the
            // eleventh win adds nothing here.
            delta.Add(AchievementCounters.Streaks, Once(after.WinStreak == StreakLength));
            delta.Add(AchievementCounters.LongStreaks, Once(after.WinStreak == LongStreakLength));
            delta.Add(AchievementCounters.LateStreaks, Once(after.LateWinStreak == LongStreakLength));
            delta.Add(AchievementCounters.PerfectWins, Once(!mineHurt));
            delta.Add(AchievementCounters.SpeedrunWins, Once(result.Ticks < SpeedrunTicks));
            delta.Add(AchievementCounters.PhotoFinishWins, Once(result.Ticks > PhotoFinishTicks));
            // Needs at least two starting units and half or more of them lost: with 3 at start, 2
            // deaths give 4 >= 3 and count, 1 death gives 2 >= 3 and does not.
            delta.Add(AchievementCounters.ComebackWins, Once(mine >= 2 && mineStartLost * 2 >= mine));
            delta.Add(AchievementCounters.SpecialistBosses, Once(boss && SharesAType(before.BoardTypes)));
            delta.Add(AchievementCounters.ArmyWins, Once(mine >= ArmyBoard));
            delta.Add(AchievementCounters.TimeoutWins, Once(result.Ticks >= SimConstants.MaxTicks));
            delta.Add(AchievementCounters.SeeingDouble, Once(before.Enemies.Count(u => u.Shiny) >= SeeingDoubleShinies));
            // growths holds only enemy growths, and this counts only in Wild nodes.
            delta.Add(AchievementCounters.GrowthSpurts, Once(before.Kind == NodeKind.Wild && growths >= GrowthSpurtGrowths));
            delta.Add(AchievementCounters.CoachRegrets, Once(reinforced));
            delta.Add(AchievementCounters.NightOwls, Once(boss && before.Light == TimeOfDay.Night));
            delta.Add(AchievementCounters.ShinyTeams, Once(boss && before.BoardShinies >= ShinyTeamShinies));
            // Only units present at tick 0 have a start species, so a later-spawned survivor never
            // satisfies the hunted match.
            delta.Add(AchievementCounters.HuntedSurvivals, Once(before.Hunted is { } hunt && survivors.Any(id
                          => startSpecies.TryGetValue(id, out string? name)
                             && before.SpeciesOf(name) == hunt)));

            if (before.Weather is not Weather.Clear)
            {
                // Each non-clear weather gets its own counter, keyed by the weather value.
                delta.Add(AchievementCounters.WeatherWin(before.Weather), 1);
            }
        }

        return delta;
    }

    /// <summary>
    /// Every visitor event adds one to the counter for its own event id.
    /// </summary>
    public static AchievementDelta FromVisitor(EventReport report) =>
        new AchievementDelta()
            .Add(AchievementCounters.Visitor(report.EventId), 1)
            .Add(AchievementCounters.GamblerWins, Once(report.EventId == GamblerId &&
                                      report.Effects.OfType<GoldChanged>().Any(g => g.Amount > 0)))
            .Add(AchievementCounters.PremierCrafts, Once(report.Effects.OfType<Crafted>()
                .Any(c => c.Prize == CraftPrize.PremierBalls)));

    /// <summary>
    /// Only receiving a Mythical is what this counter records.
    /// </summary>
    public static AchievementDelta FromCollectorTrade(int rewardSpecies, IReadOnlySet<int> mythicals) =>
        new AchievementDelta().Add(AchievementCounters.FairTrades, Once(mythicals.Contains(rewardSpecies)));

    public static AchievementDelta FromSkyVisit() =>
        new AchievementDelta().Add(AchievementCounters.SkyWatches, 1);

    /// <summary>
    /// Needs at least 3 board entries and an element type shared by all of them. For [Fire,
    /// Flying], [Fire], [Fire, Rock] the running intersection ends at {Fire}, so it returns true.
    /// </summary>
    private static bool SharesAType(IReadOnlyList<IReadOnlyList<ElementType>> board) =>
        board.Count >= SpecialistBoard
        && board.Skip(1).Aggregate(
            board[0].AsEnumerable(),
            (common, types) => common.Intersect(types)).Any();

    /// <summary>
    /// Converts a condition into a 0 or 1 counter increment.
    /// </summary>
    private static int Once(bool done) => done ? 1 : 0;

    public static AchievementDelta FromEvolution(Species evolved) =>
        new AchievementDelta().Add(AchievementCounters.Evolutions, 1).Add(AchievementCounters.ThirdStageEvolutions, evolved.Stage == 2 ? 1 : 0);

    public static AchievementDelta FromStats(PlayStats stats) =>
        new AchievementDelta().Best(AchievementCounters.BattleMinutes, stats.BattleMilliseconds / 60000);
}
