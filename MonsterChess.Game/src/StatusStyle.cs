using Godot;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Game;

/// <summary>How conditions look: a tint for each, and the small square pips beside a unit's bar.</summary>
public static class StatusStyle
{
    /// <summary>A condition's tint, taken from the element that gives it; sleep is a dusk grey.</summary>
    public static Color Colour(StatusCondition status) => status switch
    {
        StatusCondition.Burn => TypePalette.For(ElementType.Fire),
        StatusCondition.Poison => TypePalette.For(ElementType.Poison),
        StatusCondition.Paralysis => TypePalette.For(ElementType.Electric),
        StatusCondition.Sleep => new Color("8890b0"),
        StatusCondition.Confusion => TypePalette.For(ElementType.Psychic),
        StatusCondition.Slow => TypePalette.For(ElementType.Ice),
        _ => Colors.White,
    };

    /// <summary>A condition's pip: a <paramref name="size"/>-pixel square in its tint, outlined in ink.</summary>
    public static void DrawPip(CanvasItem canvas, Vector2 at, StatusCondition status, float size) =>
        Pip(canvas, at, size, Colour(status));

    /// <summary>The empower pip: the boosted element's colour (gold when any element) with a white arrow up.</summary>
    public static void DrawEmpowerPip(CanvasItem canvas, Vector2 at, ElementType? type, float size)
    {
        Pip(canvas, at, size, type is { } t ? TypePalette.For(t) : UiPalette.GoldLight);
        var mid = at.X + size / 2f;
        canvas.DrawColoredPolygon(new[]
        {
            new Vector2(mid, at.Y + 2f), new Vector2(at.X + size - 2f, at.Y + size - 3f), new Vector2(at.X + 2f, at.Y + size - 3f),
        }, UiPalette.White);
    }

    /// <summary>The blind pip: a dark square crossed by a closed eye's white line.</summary>
    public static void DrawBlindPip(CanvasItem canvas, Vector2 at, float size)
    {
        Pip(canvas, at, size, UiPalette.Ink.Lerp(UiPalette.White, 0.25f));
        canvas.DrawRect(new Rect2(at.X + 2f, at.Y + size / 2f - 1f, size - 4f, 2f), UiPalette.White);
    }

    private static void Pip(CanvasItem canvas, Vector2 at, float size, Color fill)
    {
        canvas.DrawRect(new Rect2(at, new Vector2(size, size)), UiPalette.Ink);
        canvas.DrawRect(new Rect2(at + Vector2.One, new Vector2(size - 2f, size - 2f)), fill);
    }
}
