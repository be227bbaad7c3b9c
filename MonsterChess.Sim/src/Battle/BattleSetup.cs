using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Battle;

/// <summary>An authored deployment: a unit's kind and the floor-grid cell it stands on.</summary>
public readonly record struct UnitPlacement(UnitSpec Spec, int Column, int Row);

/// <summary>
/// Everything a battle needs beyond the units: the deployments, the authored seed, and the
/// optional extras: a reinforcement for B, potions for A, growth for B and the weather.
/// </summary>
public sealed record BattleSetup(
    IReadOnlyList<UnitPlacement> TeamA,
    IReadOnlyList<UnitPlacement> TeamB,
    ulong Seed,
    UnitSpec? TeamBReinforcement = null,
    IReadOnlyList<Hex>? TeamAPotions = null,
    TeamBGrowth? TeamBGrowth = null,
    Weather Weather = Weather.Clear);

/// <summary>
/// Enemy party growth: the grown unit specs and the percent marks at which they apply.
/// </summary>
public sealed record TeamBGrowth(
    IReadOnlyList<UnitSpec> Grown,
    IReadOnlyList<int> AtPercents);
