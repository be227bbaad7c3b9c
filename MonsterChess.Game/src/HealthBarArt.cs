using Godot;
using MonsterChess.Playback;
using MonsterChess.Sim.Units;

namespace MonsterChess.Game;

/// <summary>
/// A unit's bar: on an ink backing, the HP strip (the fill in the team's colour, the ward on the same scale, and
/// the amber chip a hit leaves behind), a 1-px seam, then the energy strip with a white mark where a cast may come
/// early; once the unit may cast, the energy glows gold in and out.
/// </summary>
public static class HealthBarArt
{
    private const float Seam = 1f;
    private const float ReadyPulseSeconds = 0.8f;

    /// <summary>The bar's height: both strips and the seam between them.</summary>
    public static float Height(float hpHeight, float energyHeight) => hpHeight + Seam + energyHeight;

    /// <summary>Draws the bar in <paramref name="rect"/>; <paramref name="trail"/> is the damage trail's fraction.</summary>
    public static void Draw(CanvasItem canvas, Rect2 rect, float hpHeight, BarValues bar, double trail)
    {
        var at = rect.Position;
        var width = rect.Size.X;
        canvas.DrawRect(new Rect2(at - Vector2.One, rect.Size + Vector2.One * 2f), UiPalette.Ink);

        var fill = BarMath.Fill(bar.Hp, bar.Shield, bar.MaxHp);
        if (trail > fill.Hp) canvas.DrawRect(Span(at, width, hpHeight, fill.Hp, trail), UiPalette.Amber);
        if (fill.Hp > 0) canvas.DrawRect(Span(at, width, hpHeight, 0, fill.Hp), bar.Team == Team.A ? UiPalette.HpLight : UiPalette.Red);
        if (fill.ShieldEnd > fill.ShieldStart)
            canvas.DrawRect(Span(at, width, hpHeight, fill.ShieldStart, fill.ShieldEnd), UiPalette.Shield);

        if (bar.EnergyMax <= 0) return;
        var energyAt = at + new Vector2(0f, hpHeight + Seam);
        var energyHeight = rect.Size.Y - hpHeight - Seam;
        var energy = Math.Clamp((double)bar.Energy / bar.EnergyMax, 0, 1);
        var pulse = 0.5f + 0.5f * Mathf.Sin((float)ArtClock.Seconds * Mathf.Tau / ReadyPulseSeconds);
        var colour = bar.Ready ? UiPalette.Energy.Lerp(UiPalette.GoldLight, pulse) : UiPalette.Energy;
        if (energy > 0) canvas.DrawRect(Span(energyAt, width, energyHeight, 0, energy), colour);
        if (bar.CastCut > 0)
        {
            var cut = (double)(bar.EnergyMax - bar.CastCut) / bar.EnergyMax;
            canvas.DrawRect(new Rect2(energyAt.X + Mathf.Round(width * (float)cut), energyAt.Y, 1f, energyHeight), UiPalette.White);
        }
    }

    // The part of a strip between two fractions of its width, on whole pixels.
    private static Rect2 Span(Vector2 at, float width, float height, double from, double to)
    {
        var left = Mathf.Round(width * (float)from);
        return new Rect2(at.X + left, at.Y, Mathf.Round(width * (float)to) - left, height);
    }
}
