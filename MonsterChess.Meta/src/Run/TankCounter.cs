/*
 * Holds a species id paired with a count as an immutable value-equality record.
 */
namespace MonsterChess.Meta.Run;

public sealed record TankCounter(int SpeciesId, int Count);
