/*
 * Declares immutable effect frames as sealed positional records deriving from EffectFrame, each
 * holding board points, an id string and a double timing value, and comparing by value.
 */
using System.Collections.Generic;
using MonsterChess.Sim;

namespace MonsterChess.Playback;

/// <summary>
/// Swipe, Shot and ShotHit share one field layout and differ only by type.
/// </summary>
public sealed record Swipe(BoardPoint Position, BoardPoint Heading, string SpeciesId, double Age) : EffectFrame;
public sealed record Shot(BoardPoint Position, BoardPoint Heading, string SpeciesId, double Age) : EffectFrame;
public sealed record ShotHit(BoardPoint Position, BoardPoint Heading, string SpeciesId, double Age) : EffectFrame;
public sealed record SpellName(BoardPoint Position, string SpellId, double Age, int Stack) : EffectFrame;
/// <summary>
/// Unlike the single-position frames, SpellHit carries both a From and a To point.
/// </summary>
public sealed record SpellHit(BoardPoint From, BoardPoint To, BoardPoint Heading, string SpellId, double Ticks) : EffectFrame;
public sealed record SpellCasterEffect(BoardPoint Position, string SpellId, double Ticks, int CasterId) : EffectFrame;
