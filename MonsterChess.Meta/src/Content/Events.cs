using MonsterChess.Sim.Types;

namespace MonsterChess.Content;

/// <summary>What a visitor takes: nothing (it joins the bench), a monster dragged onto it, its gold cost,
/// stones put in the slot window, or the ball crafter's price.</summary>
public enum EventAccepts { Nothing, Monster, Gold, Stones, Crafter }

/// <summary>
/// A visitor: what it takes, what it says (placeholders {gold} {price} {stones} {tms} {ware} {name}),
/// what it gives, what it costs and from which act it comes. A stray joins as a random species.
/// </summary>
public sealed record EventSpec(
    string Id, EventAccepts Accepts, string Line, IReadOnlyList<EventOutcome> Outcomes,
    EventCost? Cost = null, int MinAct = 1, bool IsStray = false);

/// <summary>What taking a visitor costs: gold, which grows with the act, and run HP.</summary>
public sealed record EventCost(int Gold, int Hp = 0)
{
    public int GoldAt(int act) => EventScale.AtAct(Gold, act);
}

/// <summary>What a visitor gives.</summary>
public abstract record EventOutcome;

/// <summary>Gold gained, or lost when negative; grows with the act like a cost.</summary>
public sealed record GoldOutcome(int Amount) : EventOutcome
{
    public int AmountAt(int act) => EventScale.AtAct(Amount, act);
}

/// <summary>Run HP healed, or lost when negative.</summary>
public sealed record HpOutcome(int Amount) : EventOutcome;

/// <summary>Stones of a fixed type, or (null) of a type suiting the monster given or the party.</summary>
public sealed record StonesOutcome(int Count, ElementType? Type = null) : EventOutcome;

/// <summary>A fixed TM, or (null) one drawn.</summary>
public sealed record TmOutcome(string? TmId = null) : EventOutcome;

/// <summary>XP to a random party monster or to the monster given.</summary>
public sealed record XpOutcome(int Amount, bool RandomMonster) : EventOutcome;

/// <summary>That many levels' XP to a random party monster or to the monster given.</summary>
public sealed record LevelsOutcome(int Amount, bool RandomMonster) : EventOutcome;

/// <summary>A monster of the species joins.</summary>
public sealed record RecruitOutcome(int SpeciesId) : EventOutcome;

/// <summary>A drawn amulet.</summary>
public sealed record AmuletOutcome : EventOutcome;

/// <summary>The monster given grows one size, paid in stones.</summary>
public sealed record GiantOutcome : EventOutcome;

/// <summary>The ware drawn for the visit.</summary>
public sealed record WareOutcome : EventOutcome;

/// <summary>A later wild fight turns Mythical.</summary>
public sealed record LureOutcome : EventOutcome;

/// <summary>The crafter's prize.</summary>
public sealed record CraftOutcome : EventOutcome;

/// <summary>One branch, drawn by weight, is applied.</summary>
public sealed record ChanceOutcome(IReadOnlyList<ChanceBranch> Branches) : EventOutcome;

/// <summary>A branch of a <see cref="ChanceOutcome"/>: its weight and what it gives.</summary>
public sealed record ChanceBranch(int Weight, IReadOnlyList<EventOutcome> Outcomes);

/// <summary>What a visitor charges and pays grows with the act: a fifth more every act.</summary>
internal static class EventScale
{
    public static int AtAct(int amount, int act) => amount * (4 + act) / 5;
}
