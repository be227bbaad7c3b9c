using MonsterChess.Sim.Units;

namespace MonsterChess.Playback;

/// <summary>
/// A monster's whole-unit body pose for one frame - an offset from its tile, a
/// squash/stretch and skew, a rotation, a dissolve 0 (solid) to 1 (gone) for a
/// fading monster, a rim-light on its silhouette 0 to 1, and how high to draw its
/// shadow.
/// </summary>
/// <param name="Offset">Where the body sits, by core-art pixels.</param>
/// <param name="ScaleX">Horizontal scale about its feet.</param>
/// <param name="ScaleY">Vertical scale about its feet.</param>
/// <param name="Skew">Lean, as a slant angle.</param>
/// <param name="Rotation">Falling aside of a beaten monster, in radians.</param>
/// <param name="Dissolve">How far the monster has winked out, chosen over <c>Color.a</c> so a fading monster reads as fading rather than dimmed.</param>
/// <param name="Rim">How strong the bright edge is while casting; zero otherwise.</param>
/// <param name="ShadowScale">How high to draw its shadow - smaller under a floater, shrinks on a faint.</param>
public readonly record struct MonsterPose(
    BoardPoint Offset,
    double ScaleX,
    double ScaleY,
    double Skew,
    double Rotation,
    double Dissolve,
    double Rim,
    double ShadowScale);

/// <summary>
/// The monsters' body poses, and their state transitions, as pure functions.
///
/// Idle and action ease against each other.  An action beats idle <i>instead
/// of</i> stacking on it, eased out and back in rather than cut, so control
/// hands back cleanly.
///
/// The helpers <see cref="Snap"/>, <see cref="Quantise"/> and
/// <see cref="QuantiseSkew"/> keep offsets, scales and slants on whole pixels.
/// </summary>
public static class Poses
{
    /// <summary>How high a floater hovers on its body; the shadow stays on the ground.</summary>
    private const double FloaterHover = 3.5;

    /// <summary>The hit's knock-back distance, kept small and settling back.</summary>
    private const double HitKnock = 3.0;

    /// <summary>Cast rise at the height of a cast.</summary>
    private const double CastRise = 4.0;

    /// <summary>How far idle pulls back as an action wakes, and as it resumes - a blend rather than a cut.</summary>
    private const double IdleRamp = 0.15;

    /// <summary>The share of an action that is its wind-up, so the distance reads before it lands.</summary>
    private const double WindUpShare = 1.0 / 3.0;

    /// <summary>Solid, unskewed, unrotated, undissolved - the pose every rule builds on.</summary>
    private struct Pose
    {
        public double X, Y, Sx, Sy, Skew, Rotation, Dissolve, Rim, Shadow;

        public Pose()
        {
            // Scale and shadow start at 1 because the blend steps multiply into them; X, Y, skew,
            // rotation, dissolve and rim add from zero, so a fresh Pose changes nothing.
            Sx = Sy = Shadow = 1.0;
        }
    }

    /// <summary>The body's height above its feet.</summary>
    public static double HoverHeight(BodyStyle style) =>
        style == BodyStyle.Floater ? FloaterHover : 0;

    /// <summary>Snap a pixel value to a whole pixel, half away from zero.</summary>
    public static double Snap(double artPixels) =>
        Math.Round(artPixels, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Quantise a scale so one core-art pixel is a whole number of input pixels.
    /// </summary>
    public static double Quantise(double scale, int artPixels) =>
        artPixels <= 0
            ? scale
            : Math.Round(scale * artPixels, MidpointRounding.AwayFromZero) / artPixels;

    /// <summary>
    /// Quantise skew so the shear amount is a whole number of input pixels - the
    /// skew analogue of <see cref="Quantise"/>.
    /// </summary>
    public static double QuantiseSkew(double skew, int artHeight) =>
        artHeight <= 0
            ? skew
            : Math.Atan(Math.Round(Math.Tan(skew) * artHeight, MidpointRounding.AwayFromZero) / artHeight);

    /// <summary>
    /// The pose transform at one input's age into its move.  Every action eases
    /// its idle out, and back in at its end, so neither cuts.  Status, attack,
    /// hit, cast and faint then add to it in turn.
    /// </summary>
    public static MonsterPose At(MotionInput input)
    {
        Pose p = new Pose();
        UnitMotion m = input.Motion;

        // The body floats; only the idle bob adds to it.
        p.Y -= HoverHeight(input.Style);

        // A floater's shadow is drawn smaller below it.
        if (input.Style == BodyStyle.Floater)
        {
            p.Shadow = 0.85;
        }

        // The weight is the smallest of every running action's dip, so overlapping actions never
        // bring idle back early.
        double weight = IdleWeight(m);

        // Idle, weighted by how far it has given way to an action.
        if (weight > 0)
        {
            Pose idle = new Pose();
            Idle(ref idle, input);
            p.X += weight * idle.X;
            p.Y += weight * idle.Y;
            // Scales blend by their distance from 1, not linearly from zero, so a weight of 0
            // leaves the scale at 1 and does not collapse the body. For example, idle Sy 0.94 at
            // weight 0.5 gives 0.97.
            p.Sx *= 1.0 + weight * (idle.Sx - 1.0);
            p.Sy *= 1.0 + weight * (idle.Sy - 1.0);
            p.Skew += weight * idle.Skew;
            p.Rotation += weight * idle.Rotation;
            p.Shadow *= 1.0 + weight * (idle.Shadow - 1.0);
        }

        Status(ref p, input);

        if (m.AttackAge is double attackAge)
        {
            Attack(ref p, input.Style, attackAge, m.AttackHeading, m.AttackMelee);
        }

        if (m.HitAge is double hitAge)
        {
            // The knock-back falls off with the square of the remaining time, so it is full at age
            // 0 and settles to nothing at age 1, with the steepest return early.
            double fade = 1.0 - hitAge;
            p.X += m.HitFrom.X * HitKnock * fade * fade;
            p.Y += m.HitFrom.Y * HitKnock * fade * fade;

            // One short shake so a physical hit reads physical.
            if (hitAge < 0.5)
            {
                // Flips every 1/12 of the hit's age, giving about six alternations across the
                // first half before the shake stops.
                p.X += ((int)(hitAge * 12) % 2 == 0) ? 1.0 : -1.0;
            }
        }

        if (m.CastAge is double castAge)
        {
            // Zero at both ends of the cast and peaking at its midpoint, so the rise, rim and
            // shadow shrink return to rest. The wobble runs a full cycle, squashing in the first
            // half and stretching in the second.
            double up = Math.Sin(Math.PI * castAge);
            double wobble = Math.Sin(2 * Math.PI * castAge);
            p.Y -= CastRise * m.CastStrength * up;
            p.Sy *= 1.0 - 0.12 * m.CastStrength * wobble;
            p.Sx *= 1.0 + 0.08 * m.CastStrength * wobble;
            // The rim is assigned rather than added, because only the cast drives it.
            p.Rim = m.CastStrength * up;
            p.Shadow *= 1.0 - 0.2 * m.CastStrength * up;
        }

        if (m.FaintAge is double faintAge)
        {
            Faint(ref p, input.Style, faintAge, input.Heading);
        }

        return new MonsterPose(
            new BoardPoint(p.X, p.Y),
            p.Sx,
            p.Sy,
            p.Skew,
            p.Rotation,
            p.Dissolve,
            p.Rim,
            p.Shadow);
    }

    /// <summary>
    /// How much of idle has <i>not</i> yet given way, in 0..1 - it eases out as
    /// an action starts and back in as it ends.  A faint takes it over for good.
    /// </summary>
    private static double IdleWeight(UnitMotion m)
    {
        double weight = 1.0;

        if (m.AttackAge is double attackAge)
        {
            weight = Math.Min(weight, Dip(attackAge));
        }

        if (m.CastAge is double castAge)
        {
            weight = Math.Min(weight, Dip(castAge));
        }

        if (m.FaintAge is double faintAge)
        {
            // A faint only ramps out: past age 0.15 the weight stays 0 and never returns.
            weight = Math.Min(weight, Math.Clamp(1.0 - faintAge / IdleRamp, 0.0, 1.0));
        }

        return weight;
    }

    private static double Dip(double age) =>
        Math.Clamp(Math.Max(1.0 - age / IdleRamp, 1.0 - (1.0 - age) / IdleRamp), 0.0, 1.0);

    /// <summary>
    /// The idle loop's clock in seconds, offset per monster so two of a kind do
    /// not breathe in step - frozen while the monster is stunned or staggered,
    /// faster while burning or seared and slower while chilled.
    /// </summary>
    private static double LoopTime(MotionInput input)
    {
        // Two monsters with seeds one apart sit 0.37 s apart on the loop.
        double offset = input.Seed * 0.37;
        if (input.Stunned || input.Status == StatusCondition.Paralysis)
        {
            // Returning only the offset freezes the loop at its phase, so a stunned monster holds
            // still instead of snapping to a shared pose.
            return offset;
        }

        double rate = input.Status switch
        {
            StatusCondition.Burn or StatusCondition.Poison => 1.5,
            StatusCondition.Slow => 0.5,
            _ => 1.0,
        };

        return input.Seconds * rate + offset;
    }

    /// <summary>
    /// The per-behaviour idle loop, with a phase per monster, written into one
    /// <see cref="Pose"/> the action eases toward.
    /// </summary>
    private static void Idle(ref Pose p, MotionInput input)
    {
        double t = LoopTime(input);

        switch (input.Style)
        {
            case BodyStyle.Hopper:
            {
                // A hop, then a short squash as it lands.
                double hop = Frac(t / 1.2);
                // The hop's 1.2 s cycle is airborne for the first 30%, squashes on landing up to
                // 45%, and rests flat for the remainder.
                if (hop < 0.3)
                {
                    p.Y -= 2.0 * Math.Sin(Math.PI * hop / 0.3);
                }
                else if (hop < 0.45)
                {
                    double squash = Math.Sin(Math.PI * (hop - 0.3) / 0.15);
                    p.Sy *= 1.0 - 0.1 * squash;
                    p.Sx *= 1.0 + 0.06 * squash;
                }

                break;
            }

            case BodyStyle.Floater:
            {
                // A slow hover; the shadow bobs too, as a lift would.
                double hover = Math.Sin(2 * Math.PI * t / 1.8);
                p.Y -= 0.5 * hover;
                // Dividing by 0.85 scales the bob against the floater's base shadow, so its
                // relative wobble is about 5.9% rather than 5%.
                p.Shadow *= 1.0 - 0.05 * hover / 0.85;
                break;
            }

            case BodyStyle.Heavy:
            {
                // A slow breath that squashes and widens the body.
                double breath = (1.0 - Math.Cos(2 * Math.PI * t / 2.0)) / 2.0;
                p.Sy *= 1.0 - 0.06 * breath;
                p.Sx *= 1.0 + 0.04 * breath;
                break;
            }

            case BodyStyle.Swayer:
            {
                // A lean first one way and then the other.
                p.Skew += 0.08 * Math.Sin(2 * Math.PI * t / 1.6);
                break;
            }
        }
    }

    /// <summary>
    /// The state poses a monster beats its behaviour with - Burning and Seared
    /// shiver, Chilled is held flatter, Staggered shakes, Confused sways side
    /// to side.
    /// </summary>
    private static void Status(ref Pose p, MotionInput input)
    {
        // While stunned, time is fixed at the seed's phase, so the status shakes hold still too.
        double t = input.Stunned ? input.Seed * 0.37 : input.Seconds;

        switch (input.Status)
        {
            case StatusCondition.Slow:
            {
                // Held flatter than a breath.
                p.Sy *= 0.92;
                break;
            }

            case StatusCondition.Paralysis:
            {
                // A one-pixel shake.
                p.X += (int)(t * 8 + input.Seed) % 3 - 1;
                break;
            }

            case StatusCondition.Confusion:
            {
                // A slow sway side to side.
                p.Rotation += 0.12 * Math.Sin(2 * Math.PI * t / 0.9 + input.Seed);
                break;
            }

            case StatusCondition.Burn:
            case StatusCondition.Poison:
            {
                // A shiver.
                if ((int)(t * 6 + input.Seed) % 4 == 0)
                {
                    p.X += 1;
                }

                break;
            }
        }
    }

    /// <summary>
    /// A monster's motion while it acts, by <see cref="BodyStyle"/> - a wind-up
    /// so the move says it is coming, then the act itself.
    ///
    /// <para>Melee: a Hopper squashes, then hops tall and narrow; a Floater lifts,
    /// then swoops along its heading; a Heavy leans away from its heading, then
    /// swells as it settles; a Swayer pulls back, then springs along its heading,
    /// lengthening on it.  The heading is the action's, not the facing's.</para>
    ///
    /// <para>Area: a light squash, then a small recoil from its heading.</para>
    /// </summary>
    private static void Attack(ref Pose p, BodyStyle style, double age, BoardPoint heading, bool melee)
    {
        // A vertical heading with X equal to 0 counts as rightward.
        double sign = heading.X >= 0 ? 1.0 : -1.0;
        // Ties between X and Y favour stretching horizontally.
        bool landscape = Math.Abs(heading.X) >= Math.Abs(heading.Y);

        if (age < WindUpShare)
        {
            // The whole wind-up is the monster gathering, so the distance reads
            // before the act lands.  The ramp starts full size, so an action
            // never opens with a scale snap; it peaks at the end of the wind-up.
            double gather = Math.Sin(Math.PI / 2.0 * (age / WindUpShare));

            if (!melee)
            {
                // The body only gathers, so a cast does not shove it in either direction.
                p.Sy *= 1.0 - 0.06 * gather;
                return;
            }

            switch (style)
            {
                case BodyStyle.Hopper:
                    // This reuses IdleRamp (0.15) as the hopper's squash depth and the heavy's
                    // lean.
                    p.Sy *= 1.0 - IdleRamp * gather;
                    p.Sx *= 1.0 + 0.08 * gather;
                    break;

                case BodyStyle.Floater:
                    p.Y -= 2.0 * gather;
                    break;

                case BodyStyle.Heavy:
                    // Leans away from the heading.
                    p.Skew -= sign * IdleRamp * gather;
                    break;

                case BodyStyle.Swayer:
                    // Pulls back against its heading.
                    p.Skew -= sign * 0.2 * gather;
                    break;
            }

            return;
        }

        // The rest of the action, past the wind-up.
        double lunge = (age - WindUpShare) / (1.0 - WindUpShare);
        double swell = Math.Sin(Math.PI * lunge);
        // Settle falls from 1 to 0, so the wind-up's full pose eases out from where it ended
        // instead of cutting. Swell peaks mid-act and returns to 0.
        double settle = 1.0 - lunge;

        if (!melee)
        {
            // The body only recoils from its heading and settles.
            p.Sy *= 1.0 - 0.06 * settle;
            // Moves against the heading, which is a recoil. Swell returns to 0, so the body ends
            // back on its tile.
            p.X -= heading.X * 2.0 * swell;
            p.Y -= heading.Y * 2.0 * swell;
            return;
        }

        switch (style)
        {
            case BodyStyle.Hopper:
                // Squashed and wide, easing out.
                p.Sy *= 1.0 - IdleRamp * settle;
                p.Sx *= 1.0 + 0.08 * settle;
                p.Y -= HitKnock * swell;

                // Tall and narrow on the target.
                p.Sy *= 1.0 + 0.1 * swell;
                p.Sx *= 1.0 - 0.05 * swell;
                break;

            case BodyStyle.Floater:
                // Lifts, then swoops at the target along its heading.
                p.X += heading.X * 3.0 * swell;
                // The -2 × settle continues the wind-up's 2-pixel lift and releases it as the
                // swoop plays out.
                p.Y += heading.Y * 3.0 * swell - 2.0 * settle;
                break;

            case BodyStyle.Heavy:
            {
                // The glower, over the first part of the act only.
                double glower = lunge >= 0.4 ? 0.0 : Math.Sin(Math.PI * lunge / 0.4);

                // Leans away, easing back as it settles.
                p.Skew -= sign * IdleRamp * settle * settle;

                // The glower swells the body.
                p.Sy *= 1.0 - 0.2 * glower;
                p.Sx *= 1.0 + 0.12 * glower;
                break;
            }

            case BodyStyle.Swayer:
                // Eases out of the pull-back and leans into its heading,
                // stretching along it.
                p.Skew -= sign * 0.2 * settle;
                p.Skew += sign * 0.1 * swell;
                if (landscape)
                {
                    p.Sx *= 1.0 + 0.2 * swell;
                }
                else
                {
                    p.Sy *= 1.0 + 0.2 * swell;
                }

                break;
        }
    }

    /// <summary>
    /// A beaten monster - the dissolve begins halfway through, taking the shadow
    /// with it, and each body falls its own way.
    /// </summary>
    private static void Faint(ref Pose p, BodyStyle style, double age, BoardPoint heading)
    {
        // Zero until age 0.5, reaching full at age 1. Age 0.75 gives 0.5.
        p.Dissolve = Math.Clamp((age - 0.5) / 0.5, 0.0, 1.0);
        // The shadow fades along with the dissolve, reaching nothing when the body is gone.
        p.Shadow *= 1.0 - p.Dissolve;

        switch (style)
        {
            case BodyStyle.Hopper:
            {
                // Crumpling over half a second - flattened to a thin wide slick.
                double crumple = Math.Min(1.0, age / 0.5);
                p.Sy *= 1.0 - 0.7 * crumple;
                p.Sx *= 1.0 + 0.2 * crumple;
                break;
            }

            case BodyStyle.Floater:
            {
                // Drifting up.
                p.Y -= 10.0 * age;
                break;
            }

            case BodyStyle.Heavy:
            {
                // Toppling over away from its heading.
                double topple = Math.Min(1.0, age / 0.6);
                double ease = topple * topple * (3.0 - 2.0 * topple);
                // Smoothstep eases the fall in and out over 0.6 of the faint. The body topples to
                // a quarter turn away from its heading, with a rightward or zero heading falling
                // the negative way.
                p.Rotation = (heading.X >= 0.0 ? -1.0 : 1.0) * Math.PI / 2.0 * ease;
                break;
            }

            case BodyStyle.Swayer:
            {
                // Folding in place.
                p.Sy *= 1.0 - age;
                break;
            }
        }
    }

    /// <summary>
    /// Always in [0, 1), negatives included, so the hop phase wraps correctly for any loop time.
    /// </summary>
    private static double Frac(double x) => x - Math.Floor(x);
}
