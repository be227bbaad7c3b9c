using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Battle;

/// <summary>
/// Outcome of a deterministic battle: the winning team, the tick the battle ended on,
/// the ids of the surviving units and the recorded events.
/// </summary>
/// <remarks>
/// Re. <c>Ticks</c>: end tick of the battle, or <see cref="SimConstants.MaxTicks"/> on timeout.
/// </remarks>
public sealed record BattleResult(
    Team Winner,
    int Ticks,
    IReadOnlyList<int> SurvivingUnitIds,
    IReadOnlyList<BattleEvent> Events);
