using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

/// <summary>The starting condition a <see cref="RunState"/> was created with — captured so a restart can rebuild an equivalent run.</summary>
/// <param name="StarterId">The species to keep as the already-recruited starter, or <c>null</c> to pick the rarest common.</param>
/// <param name="First">Whether the player moves first from the first board.</param>
public readonly record struct Opening(int? StarterId, bool First);

/// <summary>
/// An event handler's consequence, expressed as data — so the same effect the screen applied optimistically can be
/// returned from <see cref="RunState.Apply"/> and re-applied to fold it into a server-approved state without running
/// any UI.
/// </summary>
/// <remarks>
/// What is <b>not</b> here: reroll consumption, the relic edit list, and the starter reveal's own bookkeeping.
/// </remarks>
public abstract record EventEffect;

/// <summary>Gold granted (positive) or spent (negative).</summary>
public sealed record GoldChanged(int Amount) : EventEffect;

/// <summary>Starting-team HP granted (positive) or lost (negative).</summary>
public sealed record HpChanged(int Amount) : EventEffect;

/// <summary>A held item added to the run's inventory.</summary>
public sealed record ItemGained(BoardItem Item) : EventEffect;

/// <summary>
/// Starting-team XP awarded to the monster with <paramref name="MonsterId"/>, together with the number of
/// <paramref name="Levels"/> it gained.
/// </summary>
public sealed record XpGained(int MonsterId, int Amount, int Levels) : EventEffect;

/// <summary>A species recruited at the given level — round trip of <see cref="RunState.Recruit"/>.</summary>
public sealed record Recruited(int SpeciesId, int Level) : EventEffect;

/// <summary>A recruit offer walked past — decrements <see cref="RunState.RecruitsRemaining"/> without a roster change.</summary>
public sealed record RecruitSkipped(int SpeciesId) : EventEffect;

/// <summary>An amulet granted to the next battle's player.</summary>
public sealed record AmuletGained(string AmuletId) : EventEffect;

/// <summary>An element stone change for a monster type.</summary>
public sealed record StonesSpent(ElementType Type, int Count) : EventEffect;

/// <summary>A TM handed over as a visitor's price.</summary>
public sealed record TmTaken(string TmId) : EventEffect;

/// <summary>BP the naturalist paid for the species found since the last visit.</summary>
public sealed record NaturalistPaid(int Gain) : EventEffect;

/// <summary>A monster grown one size; <paramref name="Size"/> is its size afterwards.</summary>
public sealed record GrewGiant(int MonsterId, GiantSize Size) : EventEffect;

/// <summary>A lure set: a Mythical is on its way.</summary>
public sealed record LureSet() : EventEffect;

/// <summary>What the crafter made, and how many.</summary>
public sealed record Crafted(CraftPrize Prize, int Count) : EventEffect;

/// <summary>A visitor's event as it played out: its id and every effect, in order.</summary>
public sealed record EventReport(string EventId, IReadOnlyList<EventEffect> Effects);
