// Stands in for the Godot engine: it makes the stand-in's scene tree with the game's Main as its root, runs
// frames (ready, process, draw) at 60 per second, and prints each battle and what was drawn, until the run is
// lost, a battle is refused, or the frame limit given on the command line (default 3000) is reached.
using Godot;
using MonsterChess.Game;
using MonsterChess.Meta.Run;

var limit = args.Length > 0 ? int.Parse(args[0]) : 3000;
var main = new Main { Name = "Main" };
var tree = new SceneTree(main);
Console.WriteLine($"MonsterChess on the Godot stand-in: {limit} frames at 1/60 s, capture run, act {main.Run.Act}; team A is the party");

// The most commands any one frame showed, per node type, since the last battle ended: (nodes, commands).
var drawn = new Dictionary<string, (int Nodes, int Commands)>();
BattleScreen? shown = null;
int frame = 0, won = 0, lost = 0;
while (frame < limit && main.Run.Phase != RunPhase.Lost && main.Refusal is null)
{
    tree.Step(1.0 / 60);
    frame++;
    foreach (var kind in Visible(main).GroupBy(item => item.GetType().Name))
    {
        var seen = drawn.GetValueOrDefault(kind.Key);
        drawn[kind.Key] = (Math.Max(seen.Nodes, kind.Count()), Math.Max(seen.Commands, kind.Sum(item => item.DrawCommands.Count)));
    }
    // A battle is shown from the frame its first sample is played.
    if (shown is null && main.Battle is { Frame: { } first } battle)
    {
        var node = main.Run.CurrentNode!;
        var units = first.Units.CountBy(u => u.Team).OrderBy(t => t.Key).Select(t => $"{t.Value} {t.Key}");
        Console.WriteLine($"[{frame,5}] battle: act {main.Run.Act}, floor {node.Floor} {node.Kind} (node {node.Id}), " +
            $"units {string.Join(" vs ", units)}, {main.Result!.Ticks} ticks");
        shown = battle;
    }
    else if (shown is not null && main.Battle is null)
    {
        var report = main.Report!;
        if (report.Outcome == BattleOutcome.Win) won++;
        if (report.Outcome == BattleOutcome.Loss) lost++;
        var party = string.Join(", ", main.Run.Party.Monsters.Select(m => $"{main.Content.Catalog.ById(m.SpeciesId).Name} L{m.Level}"));
        Console.WriteLine($"[{frame,5}]   winner {main.Result!.Winner}: {report.Outcome}, HP -{report.HpLost} -> {main.Run.Hp}, " +
            $"gold +{report.GoldGained} -> {main.Run.Party.Gold}, party [{party}], now {main.Run.Phase}");
        Console.WriteLine($"          drawn (most in a frame): " +
            string.Join(", ", drawn.OrderBy(d => d.Key).Select(d => $"{d.Key} x{d.Value.Nodes} {d.Value.Commands}")));
        drawn.Clear();
        shown = null;
    }
}
if (main.Refusal is { } refusal) Console.WriteLine($"[{frame,5}] battle refused: {refusal.Reason}");
Console.WriteLine($"[{frame,5}] end: {main.Run.Phase}, act {main.Run.Act}, {main.Run.Visited.Count} nodes visited, " +
    $"{won} won, {lost} lost, HP {main.Run.Hp}, gold {main.Run.Party.Gold}");

// The canvas items shown this frame: visible, under visible parents.
static IEnumerable<CanvasItem> Visible(Node node) =>
    node.GetChildren().OfType<CanvasItem>().Where(item => item.Visible).SelectMany(item => Visible(item).Prepend(item));
