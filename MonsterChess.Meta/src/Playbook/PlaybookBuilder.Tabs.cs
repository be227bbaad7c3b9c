/*
 * Builds the playbook's help tabs for evolution, experience, TMs, amulets and events as ordered
 * lists of headings, paragraphs and tables. Figures the rules compute are read from RunRules,
 * EvolutionRules or the Progression passed in each time a tab is built, so those numbers follow
 * the rules. Examples are stone drop weights, prices, XP per battle and the XP needed per level.
 * Each method keeps no state and returns a fresh PlaybookTab whose blocks show in list order.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Playbook;

public static partial class PlaybookBuilder
{

    /// <summary>
    /// Turns the evolution cost bands into table rows and wraps the table in fixed text. The stone
    /// prices, drop weights and sell prices in the last two paragraphs come from RunRules and the
    /// given Progression. With no bands at all, the table has its header and no rows.
    /// </summary>
    private static PlaybookTab Evolution(Progression progression)
    {
        // Bands are sorted by Total so that each band's upper bound is one less than the next
        // band's Total.
        var bands = EvolutionRules.CostBands.OrderBy(b => b.Total).ToArray();
        // Each row holds three strings: the total range, the level as "Lv N", and the stone count.
        var rows = new List<IReadOnlyList<string>>();
        // An index loop rather than foreach, because each row's range needs the next band's Total.
        for (var i = 0; i < bands.Length; i++)
        {
            // Example: bands with totals 0, 300 and 450 give "Under 300", "300–449" and "450+".
            // The last band always reads "N+", even when it is the only band and its total is 0.
            var total = i + 1 == bands.Length ? $"{bands[i].Total}+"
                      : bands[i].Total == 0 ? $"Under {bands[i + 1].Total}"
                      : $"{bands[i].Total}–{bands[i + 1].Total - 1}";
            // For example, a band at Total 300 with Level 20 and 2 stones, followed by one at 450,
            // gives the row "300–449", "Lv 20", "2".
            rows.Add(Row(total, $"Lv {bands[i].Level}", $"{bands[i].Stones}"));
        }
        // The price sentence samples only two types: Fire stands for every ordinary stone and
        // Dragon gives its own price. A type priced differently from both is not shown. Both sell
        // prices are likewise sampled with Fire.
        return new PlaybookTab("Evolution", new PlaybookBlock[]
        {
            new PlaybookParagraph("Monsters never evolve on their own. Once one reaches the level and you hold the "
                + "stones, press Evolve on its panel. It keeps its level, XP, moves and place."),
            new PlaybookParagraph(
                "The stones are of the line's own type. Lines that evolved by a Fire, Water, Thunder or Leaf Stone in "
                + "the original games take that element's stone instead, and Eevee's stone picks its form. A dual-type "
                + "monster's evolution of two stones or more is paid in both its types, the main type taking the odd one."),
            new PlaybookHeading("Cost"),
            new PlaybookParagraph("What an evolution costs depends on how strong the evolved form is (its base stat "
                + "total), not on how far along its line it is."),
            new PlaybookTable(Row("Evolved form's stat total", "Level", "Stones"), rows),
            new PlaybookHeading("Finding stones"),
            new PlaybookParagraph(
                $"When evolved enemies faint, win or lose, the battle may drop a stone: each once-evolved enemy adds "
                + $"{RunRules.StoneDropWeight(1)}% and each twice-evolved one {RunRules.StoneDropWeight(2)}%, "
                + "up to 50%. At most one stone drops per battle node, "
                + "of the type that evolved one of the fallen."),
            new PlaybookParagraph(
                $"The stone seller sells stones for {RunRules.StonePrice(ElementType.Fire)} gold "
                + $"({RunRules.StonePrice(ElementType.Dragon)} for Dragon). The stone trader swaps one of yours "
                + $"for a stone of another type. A stone sells for {progression.SellerStoneSellPrice(ElementType.Fire)} gold "
                + $"at the stone seller's and {progression.StoneSellPrice(ElementType.Fire)} at the shop."),
        });
    }

    /// What a battle gives the board and the bench, what a level costs, and what XP costs in gold.
    private static PlaybookTab Experience(Progression progression)
    {
        // Sample levels for the cost table: the first five, then every fifth up to 30.
        var levels = Enumerable.Range(1, 5).Concat(Enumerable.Range(2, 5).Select(i => i * 5));
        // The bottom row adds EliteXpWinBonus to XpPerBattle, not to XpPerWin. Its bench cell
        // shows EliteBenchXpOnWin directly instead of going through BenchCell. TrainingSlot is
        // shown plus one, so slot index 0 reads as bench slot 1. The level table gets ten rows:
        // levels 1 to 5, then 10, 15, 20, 25 and 30.
        return new PlaybookTab("Experience", new PlaybookBlock[]
        {
            new PlaybookParagraph("Every battle, won or lost, gives XP to your whole team, board and bench. "
                + "XP amulets add their bonus to every monster's share."),
            new PlaybookTable(Row("Battle", "On the board", "On the bench"), new[]
            {
                Row("Lost", $"{progression.XpPerBattle} XP", BenchCell(progression)),
                Row("Won", $"{progression.XpPerWin} XP", BenchCell(progression)),
                Row("Elite or Mimic won", $"{progression.XpPerBattle + progression.EliteXpWinBonus} XP",
                    $"{progression.EliteBenchXpOnWin} XP"),
            }),
            new PlaybookParagraph("A bench monster is behind when its level is below the average level of the board. "
                + $"Bench slot {progression.TrainingSlot + 1} trains: its monster earns what a fighter would, "
                + $"and at least {progression.EliteBenchXpOnWin} XP when an elite or a Mimic falls."),
            new PlaybookHeading("Levels"),
            new PlaybookParagraph("Each level costs more XP than the last. XP left over from a big gain carries "
                + "on, so one gain can raise several levels."),
            new PlaybookTable(Row("Level", "XP to the next", "XP from level 1"),
                levels.Select(l => Row($"{l}", $"{progression.XpToNext(l)}", $"{progression.XpToReach(l)}")).ToArray()),
            new PlaybookHeading("Buying XP"),
            new PlaybookParagraph($"{progression.XpPrice} gold buys a monster {progression.XpPerPurchase} XP."),
        });
    }

    /// The bench's XP per battle, and its catch-up XP for those behind.
    private static string BenchCell(Progression progression)
        => $"{progression.BenchXpPerBattle} XP ({progression.BenchCatchUpXp} if behind)";

    /// <summary>
    /// Builds a price table and an act-weight table over tiers 1–3, then a heading and a TM list
    /// for each tier. The weight table has four rows for acts 1, 2, 3 and "4+". Each row lists
    /// RunRules.TmTierWeights(act) in order with a % sign, and its header has one column per tier
    /// after Act. The weights line up with the columns only when that call gives three values.
    /// </summary>
    private static PlaybookTab Tms(IReadOnlyList<TmSpec> tms, Progression progression)
    {
        // Only tiers 1–3 get rows and sections, so a TM of any other tier appears nowhere in this
        // tab.
        var tiers = Enumerable.Range(1, 3).ToArray();
        // Both tables build each row from a string array, with Prepend putting the row label
        // ("Act" in the header, the act number in each row) in front of the per-tier cells.
        var body = new List<PlaybookBlock>
        {
            new PlaybookParagraph("A TM teaches its move into any of a monster's four move slots, replacing the move "
                + "there. Only monsters that can learn the move take it; a TM's tooltip names who in your party can."),
            new PlaybookParagraph("An elite battle where any enemy faints, won or lost, drops a TM, drawn as if "
                + "1 act deeper. The TM seller sells them too."),
            new PlaybookTable(Row("Tier", "TM seller's price", "Sells at his shop", "Sells elsewhere"),
                tiers.Select(t => Row(TierName(t), $"{RunRules.TmPrice(t)} gold",
                    $"{progression.SellerTmSellPrice(t)} gold", $"{progression.TmSellPrice(t)} gold")).ToArray()),
            new PlaybookParagraph("Rarer TMs turn up more often in later acts:"),
            new PlaybookTable(Row(tiers.Select(TierName).Prepend("Act").ToArray()),
                Enumerable.Range(1, 4).Select(act => Row(RunRules.TmTierWeights(act).Select(w => $"{w}%").Prepend(
                    act == 4 ? "4+" : $"{act}").ToArray())).ToArray()),
        };
        // A tier with no TMs in the list still gets its heading, followed by no entries.
        foreach (var tier in tiers)
        {
            body.Add(new PlaybookHeading($"{TierName(tier)} TMs"));
            // Ordinal sorting keeps the order of TM names the same under every culture.
            body.AddRange(tms.Where(t => t.Tier == tier).OrderBy(t => t.Name, StringComparer.Ordinal)
                .Select(t => new PlaybookTm(t, SpellDescription.Summary(t.Spell))));
        }
        return new PlaybookTab("TMs", body);
    }

    /// <summary>
    /// Amulets keep the order the caller passes them in; there are no tier headings.
    /// </summary>
    private static PlaybookTab Amulets(IReadOnlyList<AmuletSpec> amulets)
    {
        var body = new List<PlaybookBlock>
        {
            new PlaybookParagraph($"An elite battle where any enemy faints, won or lost, drops an amulet, "
                + "and beating a boss lets you pick one of 3."),
            new PlaybookParagraph("Amulets last the whole run and stack: each copy adds its bonus again."),
        };
        // One PlaybookAmulet block per amulet follows the two fixed paragraphs; an empty list
        // leaves the tab with just those paragraphs.
        body.AddRange(amulets.Select(a => new PlaybookAmulet(a)));
        return new PlaybookTab("Amulets", body);
    }

    /// <summary>
    /// The chances, stone counts and HP figures in these paragraphs are literal text, not read from
    /// the rules. Only the crafter's amounts and the tutor's prices are computed, so the rest must
    /// be edited by hand when the game changes.
    /// </summary>
    private static PlaybookTab Events() => new PlaybookTab("Events", new PlaybookBlock[]
    {
        new PlaybookHeading("Visitors"),
        new PlaybookParagraph(
            "On a battle's placement, bosses included, a visitor may wait beside the board (35% of the time). "
            + "Hover it to read what it wants, then drag that onto it: a monster, gold, or the visitor itself to your bench. "
            + "Each acts once, and leaves when the fight starts, used or not. After a lost boss fight a new one may come. "
            + "Visitors never take your run HP below 1. "
            + "What a visitor charges and pays grows with the act."),
        new PlaybookParagraph(
            "From act 10, four more visitors turn a late-run stone surplus into power. "
            + "A Giant-maker grows a monster dragged onto him Big for 10 stones of its own type, Huge for 20 more. "
            + "A Merchant and a Healer instead open the stone slot window: drag in stones of any types to cover the price, and Confirm buys as many as they cover (the Merchant sells a ware drawn per visit, "
            + "the Healer mends 5 HP for every 10 stones, and never overheals). "
            + "An old altar's lure spends "
            + "30 stones to turn a later wild fight, past the ones the map already shows, into a Mythical encounter; only one lure can be out at a time."),
        new PlaybookParagraph(
            $"From act 20, a ball crafter may wait too, taking their pick of {RunRules.CrafterStones(20)} stones and {RunRules.CrafterTms(20)} TMs at that act "
            + "(more every 5 acts) to craft a random prize, vitamins everywhere or, in capture mode, sometimes "
            + $"{RunRules.CrafterUltraBalls(20)} Ultra Balls or a rarer Premier Ball instead."),
        new PlaybookParagraph(
            "The Merchant's ware is Great Ball, Ultra Ball or Rare Candy, drawn fresh each visit. "
            + "A Rare Candy sits in the inventory until dragged onto a monster for an instant level, "
            + "auto-learning a move on an even one."),
        new PlaybookHeading("Merchants"),
        new PlaybookParagraph(
            "Merchants may wait on any battle's placement too, and leave when the fight starts:"),
        new PlaybookTable(Row("Merchant", "Chance", "What he does"), new[]
        {
            Row("Stone trader", "33%", "Swaps one of your stones for one of another type, once"),
            Row("Stone seller", "15%", "Turns the shop into a stone shop until you buy one"),
            Row("TM seller", "15%", "Turns the shop into a TM shop until you buy one"),
            Row("Move tutor", "15%", "Teaches one of your monsters a move from its whole movelist, for gold"),
        }),
        new PlaybookParagraph(
            "Select a monster, then press Teach on the move tutor: he offers up to four moves it can learn, at any level. "
            + "Each monster keeps its offers until you reroll them (2 gold). He leaves once he has taught one."),
        new PlaybookTable(Row("Band", "Tutor's price"), SpellSpec.LearnLevels.Select(
            (level, i) => Row(new string('★', i + 1), $"{RunRules.TutorPrice(level)} gold")).ToArray()),
        new PlaybookHeading("The coach"),
        new PlaybookParagraph(
            "At elites a coach stands with the enemy. When his side is down to its last monster, "
            + "he may send in one more (33% of the time). If that monster helps beat you, "
            + "or draw, he takes 3 gold instead of paying you the consolation gold."),
    });
}
