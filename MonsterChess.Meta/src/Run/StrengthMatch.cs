using System;
using System.Collections.Generic;
using System.Linq;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Run;

// The squad you bring sets the bar. Before battle, stats are rescaled with the
// same factors, taken from both sides' whole-squad totals:
//
//     factor = your total × percent ÷ (enemy total × 100)
//
// `percent` sets the bar: 100 matches the totals evenly.
public static class StrengthMatch
{
    /// <summary>
    /// Each stat gets its own factor. Hit points and the four battle stats compare squad totals,
    /// while the two intervals compare per-monster means.
    /// </summary>
    public static MatchFactors Factors(IReadOnlyList<UnitStats> player, IReadOnlyList<UnitStats> enemy, int percent) => new(
        Total(player, enemy, percent, static s => s.MaxHp),
        Total(player, enemy, percent, static s => s.Attack),
        Total(player, enemy, percent, static s => s.Defense),
        Total(player, enemy, percent, static s => s.SpecialAttack),
        Total(player, enemy, percent, static s => s.SpecialDefense),
        Average(player, enemy, percent, static s => s.AttackInterval),
        Average(player, enemy, percent, static s => s.MoveInterval));

    /// <summary>
    /// The same factors go to every monster on both sides, so the stat comes out as Ratio.Of of the
    /// old value.
    /// </summary>
    public static UnitStats Apply(UnitStats stats, MatchFactors factors) => stats with
    {
        MaxHp = factors.MaxHp.Of(stats.MaxHp),
        Attack = factors.Attack.Of(stats.Attack),
        Defense = factors.Defense.Of(stats.Defense),
        SpecialAttack = factors.SpecialAttack.Of(stats.SpecialAttack),
        SpecialDefense = factors.SpecialDefense.Of(stats.SpecialDefense),
        AttackInterval = factors.AttackInterval.Of(stats.AttackInterval),
        MoveInterval = factors.MoveInterval.Of(stats.MoveInterval)
    };

    // Your total × percent ÷ (enemy total × 100). A zero total on either side
    // leaves the stat unchanged.
    private static Ratio Total(IReadOnlyList<UnitStats> player, IReadOnlyList<UnitStats> enemy, int percent, Func<UnitStats, int> stat)
    {
        // Sums are taken in long, so many large int stats cannot overflow the total before the
        // ratio is formed.
        var enemyTotal = enemy.Sum(s => (long)stat(s));
        var ourTotal = player.Sum(s => (long)stat(s));
        // Example: your Attack sums to 300, the enemy's to 200, and percent is 100. The factor is
        // 30000 ÷ 20000, or 1.5.
        return enemyTotal == 0 || ourTotal == 0 ? Ratio.One : new Ratio(ourTotal * percent, enemyTotal * 100);
    }

    // Intervals compare per-monster means, so squads of different sizes line up.
    // Percent goes below the line, since a shorter interval is the stronger one.
    private static Ratio Average(IReadOnlyList<UnitStats> player, IReadOnlyList<UnitStats> enemy, int percent, Func<UnitStats, int> interval)
    {
        var enemyTotal = enemy.Sum(s => (long)interval(s));
        var ourTotal = player.Sum(s => (long)interval(s));
        // Example: your 2 monsters total 200 (mean 100) and the enemy's 4 total 600 (mean 150), at
        // percent 100. The factor is 80000 ÷ 120000, or 2/3. An empty enemy squad sums to 0 and
        // gets Ratio.One.
        return enemyTotal == 0 || ourTotal == 0 || player.Count == 0 ? Ratio.One : new Ratio(ourTotal * 100 * enemy.Count, enemyTotal * percent * player.Count);
    }
}
