/*
 * Holds the mimic's frozen copy of a monster as a record. Equality compares the cast-cut list
 * element by element rather than by reference, so two copies with the same contents count as
 * equal.
 */
using System.Linq;
using MonsterChess.Content;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Run;

/// <summary>The mimic's form: a frozen copy of one player monster.</summary>
public sealed record MimicUnit(
    int SpeciesId, int Level, MoveSet Moves,
    IReadOnlyList<int> CastCuts, UnitStats Stats,
    GiantSize Giant, bool Shiny, int Column, int Row)
{
    /// <summary>Cast cuts compare by content.</summary>
    public bool Equals(MimicUnit? other) =>
        other is not null && SpeciesId == other.SpeciesId && Level == other.Level
        && Moves.Equals(other.Moves) && CastCuts.SequenceEqual(other.CastCuts)
        && Stats.Equals(other.Stats) && Giant == other.Giant && Shiny == other.Shiny
        && Column == other.Column && Row == other.Row;

    /// <summary>
    /// CastCuts is left out of the hash, so records that are equal still hash alike. Records that
    /// differ only in cast cuts share a hash but stay unequal.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(SpeciesId, Level, Moves, Stats, Giant, Shiny, Column, Row);
}
