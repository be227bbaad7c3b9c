using Godot;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Sim.Types;

namespace MonsterChess.Game;

/// <summary>The icons of offers and items, each its own texture under <c>res://art/ui/icons/</c>.</summary>
public static class Icons
{
    private static Texture2D Load(string name) => GD.Load<Texture2D>($"res://art/ui/icons/{name}.png");

    /// <summary>
    /// Uses the enum member's name in invariant lower case, so the result is the same under every
    /// culture; a Fire member, for example, gives "fire".
    /// </summary>
    private static string Lower<T>(T value) where T : struct, Enum => value.ToString().ToLowerInvariant();

    /// <summary>
    /// Pads the id to three digits, so dexId 12 loads species/012.png and 151 loads
    /// species/151.png.
    /// </summary>
    public static Texture2D Species(int dexId) => Load($"species/{dexId:D3}");

    public static Texture2D Tm(ElementType type) => Load($"tm_{Lower(type)}");

    public static Texture2D ShiningStone(ElementType type) => Load($"stone_{Lower(type)}");

    /// <summary>
    /// The amulet id itself is the file name, so "amulet_gold" loads amulet_gold.png straight under
    /// the icons folder.
    /// </summary>
    public static Texture2D Amulet(string amuletId) => Load(amuletId);

    public static Texture2D Potion => Load("potion");

    public static Texture2D Ball(BallKind kind) => Load($"ball_{Lower(kind)}");

    public static Texture2D Vitamin(Vitamin kind) => Load($"vitamin_{Lower(kind)}");

    public static Texture2D Ether(EtherKind kind) => Load($"ether_{Lower(kind)}");
}
