/*
 * Immutable records capture what playback shows at one frame: a UnitFrame for each fighter and
 * EffectFrame subtypes for one-shot events. UnitFrame's trailing members are optional and default
 * to None, zero, false or null, so callers may omit them. As records, instances compare by value.
 */
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Playback;

/// <summary>A fighter at this frame.</summary>
public sealed record UnitFrame(
    int Id,
    Team Team,
    string SpeciesId,
    BoardPoint Position,
    int Hp,
    int MaxHp,
    double Flash,
    double CastPulse,
    double Alpha,
    BoardPoint Heading,
    int Energy,
    int EnergyMax,
    int Shield,
    bool Stunned,
    ElementType? DotType,
    BuffFlags Buffs,
    UnitMotion Motion,
    StatusCondition Status = StatusCondition.None,
    int BlindChance = 0,
    bool Transformed = false,
    int EmpowerPercent = 0,
    ElementType? EmpowerType = null,
    int CastCut = 0,
    double? Growth = null);

/// <summary>A one-shot event: a number to pop.</summary>
public abstract record EffectFrame;

/// <summary>
/// This is the only EffectFrame subtype here, and SpellId stays null unless a caller supplies one.
/// </summary>
public sealed record DamageNumber(
    BoardPoint Position,
    int Amount,
    Effectiveness Effectiveness,
    double Age,
    string? SpellId = null) : EffectFrame;
