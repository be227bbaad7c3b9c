using System.Linq;
using Godot;
using MonsterChess.Playback;
using MonsterChess.Sim;
using MonsterChess.Sim.Types;

namespace MonsterChess.Game;

/// Step and landing kicks as homeward art. Replay-only: a kick is an outcome
/// with a position and a time, so it is derived from replayed state — the
/// only outcome log discipline permits.
public partial class KickLayer : Node2D
{
    /// The impact notes of ElementType (battle_visual_language.md): fire
    /// sparks, stone dust, frost puffs, sand. Landings there re-typify;
    /// shadow and light keep the constructed burst — impact notes by what
    /// impacting looks like, and those two do not impact.
    private static readonly ElementType[] TypedLandings =
        { ElementType.Fire, ElementType.Ground, ElementType.Water, ElementType.Flying };

    private const int StepCap = 40, LandingCap = 80;
    private const float FeetUnits = 0.45f;
    private const float Gravity = 900f;  // px/s² — local acceleration is not a legible-volume choice
    private const float ArtPixel = 2f;   // the metaphor's grain at the surface's scale

    public override void _Draw()
    {
        var screen = GetParent<BattleScreen>();
        var frame = screen.Frame;
        if (frame is null) return;

        var palette = ActPalette.For(screen.Act);
        int drawn = 0, landings = 0;
        // Newest first under the cap: scaffolding is earliest in the window
        // and would otherwise spend the whole budget before the interesting
        // tail arrives.
        foreach (var kick in frame.Scenery.Kicks.Reverse())
        {
            if (kick.Kind == KickKind.Step)
            {
                // The cap counts particles, not kicks, and is checked before the burst, so one
                // burst can run past it.
                if (drawn < StepCap)
                    drawn += Burst(screen, palette, kick, kick.Ticks,
                        count: 6 + (int)(Scatter.Unit(Seed(kick), 0, 99) * 3),
                        reach: 1f, typed: null);
                continue;
            }
            if (landings >= LandingCap) continue;

            // A pair on one target resolves together; within a pair the lower
            // effect index is this hit. SpellArt.Missile is duration-owed, so
            // the travel offset is derived rather than restated.
            var hit = frame.Effects.OfType<SpellHit>().FirstOrDefault(h =>
                h.To == HexLayout.ToPoint(kick.Hex) && h.Ticks == kick.Ticks);
            if (hit is null) continue;
            // With a missile, the burst starts 10 ticks later; before that, travel is negative and
            // nothing draws.
            double travel = kick.Ticks - (SpellArt.For(hit.SpellId).Missile is null ? 0 : PlaybackTiming.SpellFlightTicks);
            var typed = TypedLandings.Contains(
                screen.Content.Catalog.Spells[hit.SpellId].Type);
            landings += Burst(screen, palette, kick, travel,
                count: 10 + (int)(Scatter.Unit(Seed(kick), 0, 99) * 3),
                reach: 1.6f,
                typed: typed ? TypePalette.For(screen.Content.Catalog.Spells[hit.SpellId].Type) : null);
        }
    }

    private static int Seed(Kick kick) => ((kick.Hex.Q * 64 + kick.Hex.R) * 8) + (int)kick.Kind;

    /// Homeward specks that rise from the footprint and fall back toward it.
    /// String dynamics: the part of the burst that is not the hit trail.
    /// Typed landings add a handful of impact-note specks of the spell's type.
    private int Burst(BattleScreen screen, ActPalette palette, Kick kick, double ticks,
                      int count, float reach, Color? typed)
    {
        // A burst lives only while ticks is in [0, 8); outside that it draws nothing and returns
        // 0, so it spends none of the budget.
        if (ticks < 0 || ticks >= 8) return 0;
        float life = (float)(ticks / 8.0);
        // Motion time is ticks/30, separate from the fade; at ticks 4, t ≈ 0.133 and a Gravity
        // fall adds 0.5·900·0.0178 ≈ 8 px.
        float t = (float)(ticks / SimConstants.TicksPerSecond);
        var center = screen.ToScreen(HexLayout.ToPoint(kick.Hex)) + new Vector2(0, FeetUnits * ArenaLayout.HexPx * ArenaLayout.ViewScale);
        int seed = Seed(kick);
        int n = count + (typed.HasValue ? 3 + (int)(Scatter.Unit(seed, kick.StartTick, 98) * 2) : 0);

        for (int i = 0; i < n; i++)
        {
            int salt = i * 4;
            // 200° to 340° keeps sin negative, and Godot's y points down, so every speck starts
            // upward.
            float angle = Mathf.DegToRad(200 + 140 * (float)Scatter.Unit(seed, kick.StartTick, salt));
            // Speed runs from 90·reach to 180·reach px/s, so landings (reach 1.6) spray further
            // than steps.
            float speed = reach * (90 + 90 * (float)Scatter.Unit(seed, kick.StartTick, salt + 1));
            var v = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * speed;
            float gravity = palette.KicksDrift ? 135f : Gravity;
            var p = center + v * t + new Vector2(0, 0.5f * gravity * t * t);
            // Only indices at or above count are typed extras, and they exist only when typed has
            // a value.
            var c = i >= count ? typed.Value :
                palette.Kick[(int)(Scatter.Unit(seed, kick.StartTick, salt + 2) * palette.Kick.Length)];
            // Homeward art at the surface's scale: cozy's dust is fat, cute's is crisp.
            var pixel = palette.KicksDrift
                ? new Vector2(ArtPixel, ArtPixel)
                : palette.Grain == PixelGrain.Fat
                    ? new Vector2(ArtPixel, 2 * ArtPixel)
                    : new Vector2(2 * ArtPixel, 2 * ArtPixel);
            var rect = new Rect2(ArtGrid.Snap(p), pixel);
            // Alpha goes from 1 to near 0 across the eight-tick life.
            c.A = 1 - life;
            DrawRect(rect, c, true);
        }
        return n;
    }
}
