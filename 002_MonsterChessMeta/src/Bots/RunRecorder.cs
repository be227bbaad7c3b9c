using System.Collections.Generic;
using MonsterChess.Content;
using MonsterChess.Sim;

namespace MonsterChess.Meta.Bots;

/// <summary>
/// A normalised, metrics-shaped view of a single run.
/// </summary>
public sealed record RunRecord(int Act, int Floor, bool DiedAtBoss, int Depth,
    int BattlesWon, int BattlesLost, int BattlesDrawn,
    IReadOnlyList<ActEntry> ActEntries, int EvolvedMonsters, int TmsLearnt, int Amulets, int Intents);

/// <summary>
/// Average HP/gold entering one act, in fixed-point tenths, over every recorded
/// run that reached that act.
/// </summary>
public sealed record ActAverage(int Act, int Runs, int HpTenths, int GoldTenths);
