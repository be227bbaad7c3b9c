using MonsterChess.Sim.Types;

namespace MonsterChess.Content;

/// <summary>How a species fights: attackers stand back and reach far, defenders close in, supports keep between.</summary>
public enum Archetype { Attacking, Defending, Support }

/// <summary>The board row a row-bound evolution step needs: row 0 is the back, row 3 the front.</summary>
public enum EvolutionRow { Back, Middle, Front }

/// <summary>
/// A kind of monster: its number, its typing, its stage in its line, its base stats and the steps it
/// evolves by. An empty <see cref="Evolutions"/> is a final form.
/// </summary>
public sealed record Species(
    int Id, string SimId, string Name, ElementType Type1, ElementType? Type2, int Stage, Archetype Archetype,
    int Hp, int Attack, int Defense, int SpecialAttack, int SpecialDefense, int Speed)
{
    public IReadOnlyList<EvolutionStep> Evolutions { get; init; } = [];

    /// <summary>The base stat total; an evolved form's picks the cost band of the step into it.</summary>
    public int BaseTotal => Hp + Attack + Defense + SpecialAttack + SpecialDefense + Speed;

    /// <summary>The stones of its own types: those of its types that have a stone.</summary>
    public IEnumerable<ElementType> StoneTyping =>
        (Type2 is { } second ? new[] { Type1, second } : new[] { Type1 }).Where(EvolutionRules.Gen1Types.Contains);
}

/// <summary>
/// One evolution: the species it becomes, the level and stones it costs (the cost band of the
/// target), the stone types it can be paid in, and the row it needs (null: any).
/// </summary>
public sealed record EvolutionStep(
    int TargetId, int RequiresLevel, int StoneCount, IReadOnlyList<ElementType> StoneTypes, EvolutionRow? Row = null)
{
    /// <summary>The main stone: the first of the types the step is paid in.</summary>
    public ElementType StoneType => StoneTypes[0];

    /// <summary>
    /// Splits <paramref name="count"/> stones over the step's types: one type takes them all; with two
    /// or more types each pays an equal share and the earlier types take the odd ones, so a dual-type
    /// step of 3 pays 2 of the main type and 1 of the other. Types paying nothing are left out.
    /// </summary>
    public IReadOnlyList<(ElementType Type, int Cost)> StoneCosts(int count) =>
        StoneTypes.Select((type, i) => (Type: type, Cost: count / StoneTypes.Count + (i < count % StoneTypes.Count ? 1 : 0)))
            .Where(c => c.Cost > 0).ToArray();
}

/// <summary>One row of the evolution cost table: an evolved form whose base stat total is at least
/// <see cref="Total"/> (and under the next band's) needs this level and this many stones.</summary>
public sealed record CostBand(int Total, int Level, int Stones);

/// <summary>The rules every evolution shares: which types have a stone, and what a step costs.</summary>
public static class EvolutionRules
{
    /// <summary>The types that have a stone: Normal through Dragon.</summary>
    public static IReadOnlySet<ElementType> Gen1Types { get; } =
        Enum.GetValues<ElementType>().Where(t => t <= ElementType.Dragon).ToHashSet();

    /// <summary>The cost bands, by the evolved form's base stat total, lowest first.</summary>
    public static IReadOnlyList<CostBand> CostBands { get; } =
    [
        new(0, 4, 0),
        new(300, 10, 2),
        new(450, 18, 3),
        new(550, 26, 4),
    ];
}
