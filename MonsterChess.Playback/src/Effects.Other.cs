/*
 * Immutable effect-frame records for playback: spell charges, burn or poison pulses, heal numbers,
 * summons, walks with trails, and a catastrophe flash.
 */
using MonsterChess.Sim.Core;

namespace MonsterChess.Playback;

public sealed record SpellChargeEffect(BoardPoint Position, string SpellId, double Ticks, int CasterId) : EffectFrame;

public sealed record ConditionPulse(BoardPoint Position, string Source, int UnitId, double Ticks) : EffectFrame
{
    /// <summary>
    /// Source is a plain string, so these constants only give two fixed names to compare against.
    /// </summary>
    public const string Burn = "burn";
    public const string Poison = "poison";
}

/// <summary>
/// Carries Age where its siblings carry Ticks.
/// </summary>
public sealed record HealNumber(BoardPoint Position, int Amount, double Age) : EffectFrame;

public sealed record SummonEffect(BoardPoint Position, double Ticks) : EffectFrame;

public sealed record WalkEffect(BoardPoint Position, WalkDirection Direction, string SpellId, double Ticks) : EffectFrame;
public sealed record WalkTrail(BoardPoint Position, string SpellId, double Ticks) : EffectFrame;

/// <summary>
/// Has no Position, unlike every other frame here.
/// </summary>
public sealed record CatastropheFlash(double Ticks) : EffectFrame;
