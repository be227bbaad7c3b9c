using System.Collections.Generic;
using MonsterChess.Content;
using MonsterChess.Meta.Run;
using MonsterChess.Sim;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;

namespace MonsterChess.Meta.Bots;

/// <summary>
/// A normalised, metrics-shaped view of a single run.
/// </summary>
public sealed record RunRecord(int Act, int Floor, bool DiedAtBoss, int Depth,
    int BattlesWon, int BattlesLost, int BattlesDrawn,
    IReadOnlyList<ActEntry> ActEntries, int EvolvedMonsters, int TmsLearnt, int Amulets, int Intents);

/// <summary>The HP and gold a run brings into an act.</summary>
public sealed record ActEntry(int Act, int Hp, int Gold);

/// <summary>
/// Average HP/gold entering one act, in fixed-point tenths, over every recorded
/// run that reached that act.
/// </summary>
public sealed record ActAverage(int Act, int Runs, int HpTenths, int GoldTenths);

/// <summary>
/// Plays a run with a bot to its end and records it. The bot acts on every screen; the recorder
/// fights each battle through the battle step the game's start shares.
/// </summary>
public static class RunRecorder
{
    /// <summary>
    /// Plays until the run is lost, or until <paramref name="maxSteps"/> screens have been acted
    /// on: the run is endless, so the cap stops a bot that never loses.
    /// </summary>
    public static RunRecord Record(RoguelikeRun run, IRunBot bot, int maxSteps)
    {
        var entries = new List<ActEntry>();
        int won = 0, lost = 0, drawn = 0;
        for (var step = 0; step < maxSteps && run.Phase != RunPhase.Lost; step++)
        {
            // An act is entered once the starter is chosen or the act-ending pick is made: its
            // entry is noted before the bot spends anything in it.
            if (run.Phase != RunPhase.ChoosingStarter && (entries.Count == 0 || entries[^1].Act < run.Act))
                entries.Add(new ActEntry(run.Act, run.Hp, run.Party.Gold));

            var placing = run.Phase == RunPhase.Placement;
            bot.Act(run);
            if (!placing)
                continue;
            var result = StartBattle(run, out var refusal);
            if (result is null)
                BotIntent.Require(refusal!.Value, "start the battle");
            switch (FinishBattle(run, result!).Outcome)
            {
                case BattleOutcome.Win: won++; break;
                case BattleOutcome.Loss: lost++; break;
                default: drawn++; break;
            }
        }

        var died = run.Phase == RunPhase.Lost;
        return new RunRecord(run.Act, run.CurrentNode?.Floor ?? 0, died && run.CurrentNode?.Kind == NodeKind.Boss,
            run.Depth, won, lost, drawn, entries,
            run.Journal.Entries.Count(e => e.Name == "Evolve"), run.Party.TmsLearntCount,
            run.Amulets.Sum(a => a.Count), run.Journal.Entries.Count);
    }

    /// <summary>
    /// The first half of the battle step: starts the battle the placement sets up and fights it in
    /// the simulator. Null, with the run's <paramref name="refusal"/>, when no battle can start.
    /// </summary>
    public static BattleResult? StartBattle(RoguelikeRun run, out IntentResult? refusal)
    {
        var prepared = run.TryStartBattle(out var started);
        refusal = prepared is null ? started : null;
        return prepared is null ? null : BattleSimulator.Run(prepared.Setup);
    }

    /// <summary>The second half of the battle step: the run settles the fought battle.</summary>
    public static BattleReport FinishBattle(RoguelikeRun run, BattleResult result) => run.ResolveBattle(result);
}
