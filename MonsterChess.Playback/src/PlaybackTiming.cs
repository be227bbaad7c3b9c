using MonsterChess.Sim.Battle;

namespace MonsterChess.Playback;

/// <summary>
/// The fixed lengths of the playback's animations, in simulation frames (30 a second), kept
/// in one place so the pacing reads off a single sheet.
/// </summary>
public static class PlaybackTiming
{
    /// <summary>The longest a single glide is allowed to take.</summary>
    public const int MaxGlideTicks = 8;

    /// <summary>The longest a multi-step move is stretched over: a second and a half.</summary>
    public const int MaxStrideTicks = 45;

    /// <summary>
    /// The lunge forward for a melee attack.
    /// </summary>
    public const int AttackTicks = 6;

    /// <summary>
    /// The sweep of a swipe, a little longer than the lunge.
    /// </summary>
    public const int SwipeTicks = 8;

    /// <summary>The flash that is the reaction to a shot.</summary>
    public const int ShotHitTicks = 6;

    /// <summary>How far forward the sender lunges, in tiles.</summary>
    public const double LungeDistance = 0.3;

    /// <summary>The flash at each impact: short and bright, settling back to nothing.</summary>
    public const int FlashTicks = 6;

    /// <summary>A new actor: small at first, growing to full size.</summary>
    public const int GrowTicks = 30;

    /// <summary>The health bar sliding to its new value after damage or healing.</summary>
    public const int HpEaseTicks = 6;

    /// <summary>A damage or healing number: up and gone.</summary>
    public const int DamageNumberTicks = 24;

    /// <summary>The big aura pulse each cast gets: out and back to the actor's own colour.</summary>
    public const int CastPulseTicks = 12;

    /// <summary>The burst when a trigger fires: an out-and-back pulse, over before the cast pulse.</summary>
    public const int TriggerPulseTicks = 8;
    /// <summary>
    /// A fraction of the cast pulse's full strength, so the trigger burst reads as smaller.
    /// </summary>
    public const double TriggerPulseStrength = 0.5;

    /// <summary>
    /// The fade-out of an actor that has died.
    /// </summary>
    public const int DeathFadeTicks = 18;

    /// <summary>One attack step: how many frames its wind-up, hit and faint hold.</summary>
    public const int WindUpTicks = 3;
    /// <summary>
    /// The hit and the faint hold for these counts after the three-frame wind-up, a whole step
    /// lasting 3 + 6 + 18 = 27 frames when it ends in a faint.
    /// </summary>
    public const int HitTicks = 6;
    /// <summary>
    /// Matches the death fade's eighteen frames.
    /// </summary>
    public const int FaintTicks = 18;

    /// <summary>How long a spell's name shows: a second.</summary>
    public const int SpellNameTicks = 30;

    /// <summary>A cast's missile: how long it takes to cross from the sender to the defender.</summary>
    public const int SpellFlightTicks = 10;

    /// <summary>One defender's effect, animated in detail.</summary>
    public const int SpellEffectTicks = 36;

    /// <summary>A gap between a spell's defenders, long enough for the eye to tell one hit from the next and take in each one's damage.</summary>
    public const int SpellHitGapTicks = 4;

    /// <summary>How long a catastrophe holds the field: a second.</summary>
    public const int CatastropheTicks = 30;

    /// <summary>The kick each movement leg makes its start tile give with: quick, ease out, settle back before the spring.</summary>
    public const int KickTicks = 8;

    /// <summary>How long a match-won header holds the top of the sky at full flare before it starts down.</summary>
    public const int BannerFlareTicks = 20; // two-thirds of a second at the sim's rate

    /// <summary>How long a standing mark takes to kindle after the streak that earns it.</summary>
    public const int MarkFadeInTicks = 4;

    /// <summary>What one summon looks like, in frames (30 a second): a lead, then the summon.</summary>
    public const int SummonLeadTicks = 12;
    /// <summary>
    /// The summon itself, after the twelve-frame lead: 45 frames, a second and a half, in all.
    /// </summary>
    public const int SummonTicks = 33;

    /// <summary>
    /// Each frame of the capture sequence's sprite animation.
    /// </summary>
    public const int CaptureFrameTicks = 3;

    /// <summary>
    /// The ball's drop to the ground.
    /// </summary>
    public const int CaptureDropTicks = 6;

    /// <summary>
    /// Each rock takes four frames, so three rocks take twelve.
    /// </summary>
    public const int CaptureRockFrameTicks = 4;
    /// <summary>
    /// How many times the ball rocks before the click.
    /// </summary>
    public const int CaptureRocks = 3;

    /// <summary>
    /// The click that closes the capture.
    /// </summary>
    public const int CaptureClickTicks = 6;

    /// <summary>
    /// The sparkle after the click.
    /// </summary>
    public const int CaptureSparkleTicks = 12;

    /// <summary>The shrink to the ball and the ball's flight.</summary>
    public const int CaptureFlyTicks = 15;
}
