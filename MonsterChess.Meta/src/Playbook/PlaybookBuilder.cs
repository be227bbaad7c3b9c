/*
 * Builds the players' compendium tabs from the species catalog, the run's shop bands and pool, the
 * TMs and the amulets. Build takes the progression of the Capture mode, passes it to every tab
 * that shows costs or levels, and appends the mode's extra tab last if one is returned. The
 * Pokémon tab and Line share a set of shown species, which Line fills with each line's base and
 * every evolution target it reaches.
 */
using MonsterChess.Content;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Playbook;

/// Turns the data the game is assembled from into the players' compendium tabs.
public static partial class PlaybookBuilder
{

    /// <summary>
    /// Values 1 to 6 get their own names; any other value, including 0, negatives and band 7, reads
    /// "Mythical".
    /// </summary>
    public static string TierName(int tier) => tier switch
    {
        1 => "Common", 2 => "Uncommon", 3 => "Rare", 4 => "Superior",
        5 => "Epic", 6 => "Legendary", _ => "Mythical",
    };

    public static IReadOnlyList<PlaybookTab> Build(
        SpeciesCatalog catalog, RunCatalog run, IReadOnlyList<TmSpec> tms, IReadOnlyList<AmuletSpec> amulets)
    {
        var mode = Meta.Modes.GameMode.Capture;
        var progression = mode.Progression;
        var tabs = new List<PlaybookTab>
        {
            Pokemon(catalog, run, progression),
            Evolution(progression),
            Experience(progression),
            Tms(tms, progression),
            Amulets(amulets),
            Events(),
        };
        var extra = mode.ExtraPlaybookTab();
        if (extra is not null) tabs.Add(extra);
        return tabs;
    }

    internal static IReadOnlyList<string> Row(params string[] cells) => cells;

    /// The run's lines by shop band, then any pool species no band reached.
    private static PlaybookTab Pokemon(SpeciesCatalog catalog, RunCatalog run, Progression progression)
    {
        var body = new List<PlaybookBlock>
        {
            new PlaybookParagraph("Every Pokémon line a run can draw, by band: the higher a line's band, the later it "
                + "shows up and the harder it is to catch. Each arrow shows what that evolution costs: the stones and "
                + "the level it needs."),
        };
        var shown = new HashSet<int>();
        // Bands beyond ShopByTier's count, or with no species, get no heading.
        for (var tier = 1; tier <= 7; tier++)
        {
            if (tier > run.ShopByTier.Count || run.ShopByTier[tier - 1].Count == 0) continue;
            body.Add(new PlaybookHeading(TierName(tier)));
            body.AddRange(run.ShopByTier[tier - 1].Select(id => Line(id, catalog, run, progression, shown)));
        }
        var rest = run.Pool.Where(id => !shown.Contains(id)).ToArray();
        if (rest.Length > 0)
        {
            body.Add(new PlaybookHeading("Other"));
            // This second filter runs lazily while AddRange builds lines, so it sees species added
            // by earlier "Other" lines: if rest is [A, B] and A evolves into B, only A gets a
            // line.
            body.AddRange(rest.Where(id => !shown.Contains(id)).Select(id => Line(id, catalog, run, progression, shown)));
        }
        return new PlaybookTab("Pokémon", body);
    }

    /// `baseId`'s line: its evolutions that the run's pool holds, breadth first.
    private static PlaybookLine Line(int baseId, SpeciesCatalog catalog, RunCatalog run, Progression progression,
        HashSet<int> shown)
    {
        var steps = new List<PlaybookStep>();
        var queue = new Queue<int>(); queue.Enqueue(baseId);
        shown.Add(baseId);
        while (queue.TryDequeue(out var from))
        {
            var species = catalog.ById(from);
            // An evolution whose target is outside the pool is left out, and nothing past it is
            // followed, even if later stages are in the pool.
            foreach (var step in species.Evolutions.Where(s => run.Pool.Contains(s.TargetId)))
            {
                var (level, cost) = progression.EvolutionCost(species, step);
                steps.Add(new PlaybookStep(from, step.TargetId, step.StoneCosts(cost), level));
                shown.Add(step.TargetId);
                queue.Enqueue(step.TargetId);
            }
        }
        return new PlaybookLine(baseId, steps);
    }
}
