using System.Text.RegularExpressions;
using MonsterChess.Content;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Playbook;
using MonsterChess.Meta.Run;
using Xunit;

namespace MonsterChess.Tests.Playbook;

public class PlaybookTests
{
    [Fact]
    public void PlaybookOfTheShippedRunHasEveryTabAndFollowsTheRules()
    {
        var catalog = GameData.Catalog;
        var tabs = PlaybookBuilder.Build(catalog, GameData.Run, Tms.Specs, GameData.Amulets).ToDictionary(t => t.Title);
        Assert.Equal(["Pokémon", "Evolution", "Experience", "TMs", "Amulets", "Events", "Capture mode"], tabs.Keys);

        // Every evolution step of the run's lines costs the level and stones of its evolved form's band.
        var steps = tabs["Pokémon"].Blocks.OfType<PlaybookLine>().SelectMany(l => l.Steps).ToArray();
        Assert.Equal(catalog.All.Sum(s => s.Evolutions.Count), steps.Length);
        foreach (var step in steps)
        {
            var band = EvolutionRules.CostBands.Last(b => b.Total <= catalog.ById(step.ToId).BaseTotal);
            Assert.Equal((band.Level, band.Stones), (step.Level, step.Stones.Sum(s => s.Count)));
        }
        Assert.Equal(EvolutionRules.CostBands.Select(b => $"Lv {b.Level}"),
            Table(tabs["Evolution"]).Rows.Select(r => r[1]));

        // Each TM tier's price, and every TM under its tier.
        var tms = tabs["TMs"];
        Assert.Equal(Enumerable.Range(1, 3).Select(t => $"{RunRules.TmPrice(t)} gold"), Table(tms).Rows.Select(r => r[1]));
        Assert.Equal(Tms.Specs.Count(t => t.Tier <= 3), tms.Blocks.OfType<PlaybookTm>().Count());

        // The XP a battle gives, and what each level costs on from the last.
        var progression = GameMode.Capture.Progression;
        var experience = tabs["Experience"].Blocks.OfType<PlaybookTable>().ToArray();
        Assert.Equal($"{progression.XpPerWin} XP", experience[0].Rows[1][1]);
        var levels = experience[1].Rows.Select(r => r.Select(int.Parse).ToArray()).ToArray();
        Assert.All(levels, r => Assert.Equal(progression.XpToReach(r[0] + 1), r[2] + r[1]));

        // The act the mythical bosses begin.
        var capture = string.Concat(tabs["Capture mode"].Blocks.OfType<PlaybookParagraph>().Select(p => p.Text));
        var act = int.Parse(Regex.Match(capture, @"from act (\d+) it is sometimes").Groups[1].Value);
        Assert.Equal((0, true), (GameMode.Capture.MythicalBossChancePercent(act - 1), GameMode.Capture.MythicalBossChancePercent(act) > 0));
    }

    static PlaybookTable Table(PlaybookTab tab) => tab.Blocks.OfType<PlaybookTable>().First();
}
