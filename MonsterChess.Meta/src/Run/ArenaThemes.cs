using MonsterChess.Content;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

/// <summary>
/// Arena theming: a fight's theme is the element most common among its enemies.
/// </summary>
public static class ArenaThemes
{
    /// <summary>
    /// Null when the fight is unthemed: the opening fight, a fight without enemies, or a
    /// table too mixed for one element to say anything. Otherwise the most common enemy
    /// type (primary or secondary), breaking ties toward the type more enemies carry as
    /// their primary and then the lower element id.
    /// </summary>
    public static ElementType? Pick(Encounter encounter, SpeciesCatalog catalog,
        int act, int battlesEntered)
    {
        // Returning early keeps First below from running on an empty sequence.
        if (RunRules.IsOpeningFight(act, battlesEntered) || encounter.Units.Count == 0)
            return null;
        var seen = new Dictionary<ElementType, int>();
        var first = new Dictionary<ElementType, int>();
        foreach (var unit in encounter.Units)
        {
            var sp = catalog.ById(unit.SpeciesId);
            // Seen counts primary and secondary types together. First counts primaries only and
            // serves as the tie-break.
            seen[sp.Type1] = seen.GetValueOrDefault(sp.Type1) + 1;
            first[sp.Type1] = first.GetValueOrDefault(sp.Type1) + 1;
            // A dual type that repeats its primary counts once, so no unit adds two to one
            // element.
            if (sp.Type2 is { } secondType && secondType != sp.Type1)
                seen[secondType] = seen.GetValueOrDefault(secondType) + 1;
        }
        // Ties go first to the type more enemies carry as primary, then to the lower id.
        // Dictionary order is unspecified, so these ThenBy steps keep the pick deterministic.
        // First is safe because the table is non-empty here.
        var (theme, count) = seen
            .OrderByDescending(kv => kv.Value)
            .ThenByDescending(kv => first.GetValueOrDefault(kv.Key))
            .ThenBy(kv => kv.Key)
            .Select(kv => (kv.Key, kv.Value))
            .First();
        // At least a third of the table, or no theme at all.
        return count * 3 < encounter.Units.Count ? null : theme;
    }
}
