/*
 * Builds the capture mode's guide tab as an ordered list of headings, paragraphs and one table,
 * interpolating figures from CaptureRules, GameMode.Capture, Progression.Standard, PartyLimits,
 * Run.RunRules and Boosts.BoostRules at the moment Tab is called. The catch chances are computed,
 * not copied: each table cell goes through the same CaptureRules chance functions used elsewhere
 * and is then turned into text by Percent. FirstLegendaryBossAct finds the act quoted in the
 * closing paragraph by probing GameMode.Capture act by act, so that figure also follows the mode.
 */
using System.Linq;

namespace MonsterChess.Meta.Modes.Capture;

/// <summary>
/// The capture mode's guide tab; every number it quotes is read from CaptureRules, Progression or
/// GameMode, so the text follows the rules when they change, except the stone, TM, act 20 and
/// Rancher figures written here as literals.
/// </summary>
internal static class CapturePlaybook
{
    /// <summary>
    /// The table has one row per band from 1 to 7, each for a stage-0, level-1 form. Every cell
    /// starts from PokeChancePermille and applies StackChancePermille, where a ball counts as its
    /// worth in Poké Balls. Traced for band 1 (base 400): a Poké Ball is 1 try, giving 400, shown
    /// as "40%". A Great Ball is 1.5 tries, 1 − 0.6^1.5 ≈ 0.535, giving "53.5%". An Ultra Ball is
    /// 2.5 tries, giving "72.1%". Five Ultra Balls are 12.5 tries, 1 − 0.6^12.5 ≈ 0.9983, giving
    /// 998 and "99.8%". The level paragraph works the same way: level 10 gives 484000 / (484 + 81)
    /// = 856, shown as "85.6%".
    /// </summary>
    public static Playbook.PlaybookTab Tab() => new(
        "Capture mode",
        [
            new Playbook.PlaybookParagraph(
                $"The shop sells no monsters: your team grows by catching them."),
            new Playbook.PlaybookHeading("Balls"),
            new Playbook.PlaybookParagraph(
                $"You start with {CaptureRules.StarterBalls} Poké Balls. From the second battle on, on a wild "
                + $"or boss battle's placement, drag a ball onto an enemy. Up to {CaptureRules.MaxBallsPerEnemy} "
                + "balls stack on one enemy. "
                + "If that enemy faints in the battle, its stack tries to catch it with one roll, and a catch "
                + "joins your team. If it lives, the balls come back; a roll spends the whole stack, caught or "
                + $"not. Each catch gives every monster already on your team, board and bench, "
                + $"{GameMode.Capture.Progression.CatchXp} XP."),
            new Playbook.PlaybookParagraph(
                $"The chance falls with the line's band and halves for each evolution stage. Higher levels lower "
                + $"it too: a level-10 enemy keeps {Percent(CaptureRules.LevelFactorPermille(10))} of it, "
                + $"level 20 {Percent(CaptureRules.LevelFactorPermille(20))} and level 30 "
                + $"{Percent(CaptureRules.LevelFactorPermille(30))}. A Great Ball counts as 1.5 Poké Balls and "
                + "an Ultra Ball as 2.5, priced to match, so every gold buys the same chance; each Poké Ball's "
                + "worth is another try. For a level-1 base form:"),
            new Playbook.PlaybookTable(
                Playbook.PlaybookBuilder.Row(
                    "Band", "Poké Ball", "Great Ball", "Ultra Ball", $"{CaptureRules.MaxBallsPerEnemy} Ultra Balls"),
                Enumerable.Range(1, 7)
                    .Select(tier => Playbook.PlaybookBuilder.Row(
                        Playbook.PlaybookBuilder.TierName(tier),
                        Percent(CaptureRules.CaptureChancePermille(tier, 0, BallKind.Poke)),
                        Percent(CaptureRules.CaptureChancePermille(tier, 0, BallKind.Great)),
                        Percent(CaptureRules.CaptureChancePermille(tier, 0, BallKind.Ultra)),
                        Percent(CaptureRules.StackChancePermille(
                            CaptureRules.PokeChancePermille(tier, 0), Enumerable.Repeat(
                                BallKind.Ultra, CaptureRules.MaxBallsPerEnemy))))).ToArray()),
            new Playbook.PlaybookHeading("Day Care"),
            new Playbook.PlaybookParagraph(
                "Before every boss fight the Day Care man waits beside the board. Drag a Pokémon onto him to "
                + $"leave it: it leaves your team for good, and every Pokémon of yours that shares one of its types "
                + $"gains {GameMode.Capture.Progression.DayCareXp} XP."),
            new Playbook.PlaybookHeading("Naturalist"),
            new Playbook.PlaybookParagraph(
                "The Naturalist keeps track of every different Pokémon anyone's ever caught. When that count has "
                + "grown since you last saw him, 5 stones and "
                + "5 TMs turn the growth into Battle Points."),
            new Playbook.PlaybookHeading("Bench seller"),
            new Playbook.PlaybookParagraph(
                "From act 20 a bench seller may wait beside the board. He sells bench "
                + "slots past the starting " + PartyLimits.Standard.BenchSlots + ", one or several at once, at "
                + Progression.Standard.BenchSlotPrice + " gold each, up to "
                + PartyLimits.MaxBenchSlots + " in total."),
            new Playbook.PlaybookHeading("Rancher"),
            new Playbook.PlaybookParagraph(
                "From act 20 the Rancher may wait beside the board. He raises "
                + "herds: drag a Pokémon "
                + "onto him and he takes every Pokémon of the same kind off your hands, sparing the one you "
                + "dragged, and "
                + $"trains it into the herd's champion. Every Pokémon he takes adds "
                + "4% to all six stats of the spared one, up to "
                + "20% in total. Herding needs at least "
                + "three of the same kind at once, and costs "
                + "150 gold plus a fee of "
                + $"{Run.RunRules.RancherGoldPerSacrifice(1)} gold per Pokémon taken, "
                + "growing a little each act. He stays beside the board and will herd any other kind you bring him."),
            new Playbook.PlaybookHeading("Shop and acts"),
            new Playbook.PlaybookParagraph(
                "The shop's 4 slots hold Poké Balls "
                + $"({CaptureRules.BallPrice(BallKind.Poke)} gold), Great Balls "
                + $"({CaptureRules.BallPrice(BallKind.Great)}), Ultra Balls "
                + $"({CaptureRules.BallPrice(BallKind.Ultra)}) "
                + $"and Potions ({CaptureRules.PotionPrice} gold), and battles drop no Potions. "
                + $"A slot sometimes holds a vitamin ({Boosts.BoostRules.VitaminPrice} gold, Carbos "
                + $"{Boosts.BoostRules.CarbosPrice}) "
                + $"or an Ether ({Boosts.BoostRules.EtherPrice} gold, Max Ether {Boosts.BoostRules.MaxEtherPrice}) instead. "
                + "The ball crafter (from act 20) may hand out Premier Balls, "
                + $"which count as 3 Ultra Balls."),
            new Playbook.PlaybookParagraph(
                "A monster sells for half the gold its form costs to catch, counting stacks that catch at least "
                + $"half the time, so evolved and rarer forms sell for more: a common base form for "
                + $"{CaptureRules.CatchSellPrice(1, 0)} gold, its second evolution for "
                + $"{CaptureRules.CatchSellPrice(1, 2)}, a Mythical for {CaptureRules.CatchSellPrice(7, 0)}. "
                + $"Every {Progression.Standard.SellLevelStep} levels add "
                + $"{Progression.Standard.SellGoldPerLevelStep} gold."),
            new Playbook.PlaybookParagraph(
                $"An act is {GameMode.Capture.MapShapeFor(1).OrdinaryFloors} fights and a boss."),
            new Playbook.PlaybookParagraph(
                $"A boss can be caught like a wild monster, and from act {FirstLegendaryBossAct} it is sometimes "
                + "the three legendary birds, or Mewtwo and Mew.")
        ]);

    /// <summary>
    /// Returns the lowest act in 1 to 100 whose MythicalBossChancePercent is above zero. Because
    /// the property is expression-bodied, it rescans every time it is read. If no act in that range
    /// qualifies, First throws InvalidOperationException, and building the tab fails with it.
    /// </summary>
    private static int FirstLegendaryBossAct =>
        Enumerable.Range(1, 100).First(act => GameMode.Capture.MythicalBossChancePercent(act) > 0);

    /// <summary>
    /// Passes straight through to CaptureRules.Percent, so the guide's figures use the same
    /// formatting as every other caller of that method. For example, 998 reads "99.8%" and 1000
    /// reads "100%".
    /// </summary>
    public static string Percent(int permille) => CaptureRules.Percent(permille);
}
