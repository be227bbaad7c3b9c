using MonsterChess.Content;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Bots;

/// <summary>
/// How the bots weigh monsters. It reads stats, types and evolution steps — never a species id.
/// </summary>
public static class MonsterValue
{
    /// <summary>The monsters on the board, row by row from the back, each row by column.</summary>
    public static IReadOnlyList<OwnedMonster> OnBoard(Party party)
        => party.Board.OrderBy(p => p.Key.Row).ThenBy(p => p.Key.Column).Select(p => party.Find(p.Value)!).ToArray();

    /// <summary>
    /// Every monster, best first: by the battle stats it fields at its level, then by level, then by id,
    /// so the order is total.
    /// </summary>
    public static IReadOnlyList<OwnedMonster> Ranked(Party party)
        => party.Monsters.OrderByDescending(m => Worth(party, m)).ThenByDescending(m => m.Level).ThenBy(m => m.Id).ToArray();

    /// <summary>
    /// The stone types the board lacks for its evolutions, most urgent first: steps whose level is
    /// reached before those still to be levelled, then the fewest stones short, then the board order.
    /// </summary>
    public static IReadOnlyList<ElementType> NeededStones(Party party, IReadOnlyList<OwnedMonster> board)
    {
        var needs = new List<(ElementType Type, int LevelsShort, int StonesShort, int Order)>();
        for (var i = 0; i < board.Count; i++)
        {
            var monster = board[i];
            var species = party.Catalog.ById(monster.SpeciesId);
            foreach (var step in species.Evolutions)
            {
                var (level, count) = party.Progression.EvolutionCost(species, step);
                foreach (var (type, cost) in step.StoneCosts(count))
                    if (party.StonesOf(type) < cost)
                        needs.Add((type, Math.Max(0, level - monster.Level), cost - party.StonesOf(type), i));
            }
        }
        return needs.OrderBy(n => n.LevelsShort).ThenBy(n => n.StonesShort).ThenBy(n => n.Order)
            .Select(n => n.Type).Distinct().ToArray();
    }

    /// <summary>Whether the monster's species has the type, first or second.</summary>
    public static bool HasType(Party party, OwnedMonster monster, ElementType type)
    {
        var species = party.Catalog.ById(monster.SpeciesId);
        return species.Type1 == type || species.Type2 == type;
    }

    /// <summary>The sum of the unit's hit points and four battle stats at the monster's level.</summary>
    private static long Worth(Party party, OwnedMonster monster)
    {
        var stats = party.Catalog.ToUnitSpec(party.Catalog.ById(monster.SpeciesId), monster.Level, MoveSet.None).Stats;
        return (long)stats.MaxHp + stats.Attack + stats.Defense + stats.SpecialAttack + stats.SpecialDefense;
    }
}
