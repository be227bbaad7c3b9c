/*
 * Holds the element type chart as an 18 by 18 grid of effectiveness values, built once the first
 * time the class is used and then only read. Rows are attacking types and columns defending types,
 * both indexed by casting the ElementType value to int. Every pair starts at Neutral, and each
 * attacking type's row then has its listed exceptions written over it. Effectiveness reads one
 * cell, while Attacking scans a row and Defending scans a column, each returning a new array of
 * the types that match exactly.
 */
namespace MonsterChess.Sim.Types;

/// <summary>
/// The element type chart. A single number per (attacking, defending) pair:
/// multiply by <see cref="Neutral"/> / <see cref="SuperEffective"/> / <see cref="NotVeryEffective"/> (all quarters),
/// with <see cref="Immune"/> for the chart's zeroes.
/// </summary>
public static class TypeChart
{
    /// <summary>
    /// The values count quarters of damage: 0 is no effect, 2 is half, 4 is normal and 8 is double,
    /// so a stored value divided by Neutral gives the plain multiplier.
    /// </summary>
    public const int Immune = 0;
    public const int NotVeryEffective = 2;
    public const int Neutral = 4;
    public const int SuperEffective = 8;

    /// <summary>
    /// Sets both dimensions of the grid, so every ElementType used as an index has to cast to a
    /// value from 0 to 17.
    /// </summary>
    public const int TypeCount = 18;

    /// <summary>
    /// Filled by BuildTable during type initialization and never written again, so every lookup
    /// sees the same finished chart.
    /// </summary>
    private static readonly int[,] Table = BuildTable();

    /// <summary>The type-chart effectiveness of an attack of type <paramref name="attacking"/> against a target of type <paramref name="defending"/>.</summary>
    public static int Effectiveness(ElementType attacking, ElementType defending) => Table[(int)attacking, (int)defending];

    /// <summary>Every type an attack of type <paramref name="attacking"/> stands at the given multiplier against.</summary>
    public static IReadOnlyList<ElementType> Attacking(ElementType attacking, int effectiveness) =>
        Enum.GetValues<ElementType>().Where(defending => Effectiveness(attacking, defending) == effectiveness).ToArray();

    /// <summary>Every type at the given multiplier against a target of type <paramref name="defending"/>.</summary>
    public static IReadOnlyList<ElementType> Defending(ElementType defending, int effectiveness) =>
        Enum.GetValues<ElementType>().Where(attacking => Effectiveness(attacking, defending) == effectiveness).ToArray();

    private static int[,] BuildTable()
    {
        // Every cell is set to Neutral before any exceptions are written, so a pair that no list
        // mentions keeps the normal multiplier.
        var table = new int[TypeCount, TypeCount];
        for (var attacking = 0; attacking < TypeCount; attacking++)
        for (var defending = 0; defending < TypeCount; defending++)
            table[attacking, defending] = Neutral;

        // One shared empty array for the rows that list no immunities.
        var none = Array.Empty<ElementType>();

        // Worked example: for Normal against Ghost the cell ends at Immune (0), so Effectiveness
        // returns 0, while Normal against Rock returns 2, which is half damage.
        At(ElementType.Normal, [], [ElementType.Rock, ElementType.Steel], [ElementType.Ghost]);

        At(ElementType.Fire, [ElementType.Grass, ElementType.Ice, ElementType.Bug, ElementType.Steel],
                             [ElementType.Fire, ElementType.Water, ElementType.Rock, ElementType.Dragon], none);
        At(ElementType.Water, [ElementType.Fire, ElementType.Ground, ElementType.Rock],
                              [ElementType.Water, ElementType.Grass, ElementType.Dragon], none);
        At(ElementType.Electric, [ElementType.Water, ElementType.Flying],
                                 [ElementType.Electric, ElementType.Grass, ElementType.Dragon], [ElementType.Ground]);
        At(ElementType.Grass, [ElementType.Water, ElementType.Ground, ElementType.Rock],
                              [ElementType.Fire, ElementType.Grass, ElementType.Poison, ElementType.Flying, ElementType.Bug, ElementType.Dragon, ElementType.Steel], none);
        At(ElementType.Ice, [ElementType.Grass, ElementType.Ground, ElementType.Flying, ElementType.Dragon],
                            [ElementType.Fire, ElementType.Water, ElementType.Ice, ElementType.Steel], none);

        At(ElementType.Fighting, [ElementType.Normal, ElementType.Ice, ElementType.Rock, ElementType.Dark, ElementType.Steel],
                                 [ElementType.Poison, ElementType.Flying, ElementType.Psychic, ElementType.Bug, ElementType.Fairy], [ElementType.Ghost]);
        At(ElementType.Poison, [ElementType.Grass, ElementType.Fairy],
                               [ElementType.Poison, ElementType.Ground, ElementType.Rock, ElementType.Ghost], [ElementType.Steel]);
        At(ElementType.Ground, [ElementType.Fire, ElementType.Electric, ElementType.Poison, ElementType.Rock, ElementType.Steel],
                               [ElementType.Grass, ElementType.Bug], [ElementType.Flying]);
        At(ElementType.Flying, [ElementType.Grass, ElementType.Fighting, ElementType.Bug],
                               [ElementType.Electric, ElementType.Rock, ElementType.Steel], none);

        At(ElementType.Psychic, [ElementType.Fighting, ElementType.Poison],
                                [ElementType.Psychic, ElementType.Steel], [ElementType.Dark]);
        At(ElementType.Bug, [ElementType.Grass, ElementType.Psychic, ElementType.Dark],
                            [ElementType.Fire, ElementType.Fighting, ElementType.Poison, ElementType.Flying, ElementType.Ghost, ElementType.Steel, ElementType.Fairy], none);
        At(ElementType.Rock, [ElementType.Fire, ElementType.Ice, ElementType.Flying, ElementType.Bug],
                             [ElementType.Fighting, ElementType.Ground, ElementType.Steel], none);
        // Ghost is in its own super-effective list, so a Ghost attack on a Ghost target reads 8,
        // which is double damage.
        At(ElementType.Ghost, [ElementType.Psychic, ElementType.Ghost], [ElementType.Dark], [ElementType.Normal]);
        At(ElementType.Dragon, [ElementType.Dragon], [ElementType.Steel], [ElementType.Fairy]);
        At(ElementType.Steel, [ElementType.Ice, ElementType.Rock, ElementType.Fairy],
                              [ElementType.Fire, ElementType.Water, ElementType.Electric, ElementType.Steel], none);
        At(ElementType.Dark, [ElementType.Psychic, ElementType.Ghost],
                             [ElementType.Fighting, ElementType.Dark, ElementType.Fairy], none);
        At(ElementType.Fairy, [ElementType.Fighting, ElementType.Dragon, ElementType.Dark],
                              [ElementType.Fire, ElementType.Poison, ElementType.Steel], none);

        return table;

        // Writes only the row of the attacking type. The three lists are applied in a fixed order:
        // super-effective, then not very effective, then immune. If a type appeared in more than
        // one list, the later write would win, so Immune would take priority.
        void At(ElementType attacking, ElementType[] superEffective, ElementType[] notVeryEffective, ElementType[] immune)
        {
            foreach (var defending in superEffective) table[(int)attacking, (int)defending] = SuperEffective;
            foreach (var defending in notVeryEffective) table[(int)attacking, (int)defending] = NotVeryEffective;
            foreach (var defending in immune) table[(int)attacking, (int)defending] = Immune;
        }
    }
}
