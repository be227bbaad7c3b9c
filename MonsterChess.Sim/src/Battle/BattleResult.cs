using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Battle;

/// <summary>
/// Outcome of a deterministic battle: the winning team, the tick the battle ended on,
/// the ids of the surviving units and the recorded events.
/// </summary>
/// <remarks>
/// Re. <c>Ticks</c>: end tick of the battle. There is no timeout: from <see cref="SimConstants.MaxTicks"/>
/// on, Sudden Death strikes and later the board collapse bring the battle to its end.
/// </remarks>
public sealed record BattleResult(
    Team Winner,
    int Ticks,
    IReadOnlyList<int> SurvivingUnitIds,
    IReadOnlyList<BattleEvent> Events);
