using Godot;
using MonsterChess.Content;
using MonsterChess.Sim.Types;

namespace MonsterChess.Game;

/// <summary>
/// How a spell looks: <see cref="Tint"/> washes the caster while it casts (null: no wash), and a non-null
/// <see cref="Missile"/> is the colour of a shot that flies to each target before the hit lands.
/// </summary>
public sealed record SpellArt(Color? Tint, Color? Missile)
{
    private static readonly SpellArt Blank = new(null, null);

    /// <summary>
    /// The art of a spell of the game's catalog, in its element's colour: every spell but a physical blow glows on
    /// its caster, and a special spell aimed at one target flies there, unless it is a beam or walks the board as a
    /// projectile of its own. A spell the catalog lacks has no art.
    /// </summary>
    public static SpellArt For(string spellId)
    {
        if (!GameData.Catalog.Spells.TryGetValue(spellId, out var spell)) return Blank;
        var colour = TypePalette.For(spell.Type);
        var flies = spell.Category == MoveCategory.Special && spell.Area == SpellArea.Target
            && !spell.NeedsLine && !spell.Projectile;
        return new(spell.Category == MoveCategory.Physical ? null : colour, flies ? colour : null);
    }
}
