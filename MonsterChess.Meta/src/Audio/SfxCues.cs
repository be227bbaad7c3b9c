using MonsterChess.Sim;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Audio;

/// Which cue a battle's events sound (docs/features/15-issues.md). Pure, so a test
/// pins the mapping.
public static class SfxCues
{
    /// A move's type onto its cue.
    public static SfxCue ForType(ElementType type) => (SfxCue)((int)SfxCue.CastNormal + (int)type);

    /// The sfx file's name: hit_super, status_tick.
    public static string Id(SfxCue cue) => string.Concat(cue.ToString().Select(
        (c, i) => char.IsUpper(c) && i > 0 ? $"_{char.ToLowerInvariant(c)}" : char.ToLowerInvariant(c).ToString()));

    /// The cue for a blow: how effective it is decides its sound, not the move's type.
    private static SfxCue ForHit(DamageDealt damage) => damage switch
    {
        { EffectivenessSixteenths: 0 } or { Amount: 0 } => SfxCue.HitBlocked,
        { EffectivenessSixteenths: < 16 } => SfxCue.HitResisted,
        { EffectivenessSixteenths: 16 } => SfxCue.Hit,
        _ => SfxCue.HitSuper,
    };

    /// The cues a battle's events sound, each at its event's tick, and any one cue
    /// at most once a tick.
    public static IReadOnlyList<(int Tick, SfxCue Cue)> Schedule(
        IReadOnlyList<BattleEvent> events, Func<string, ElementType?> spellType)
    {
        // Keying on (tick, cue) lets two different cues share a tick while dropping a repeat of
        // the same one.
        var played = new HashSet<(int Tick, SfxCue Cue)>();
        var cues = new List<(int, SfxCue)>();
        // These are targets whose next DamageDealt comes from their status and was already
        // sounded.
        var poisoned = new HashSet<int>();
        // The tick of the last swing, cast or strike: a hit on that tick is its blow.
        var strikeTick = -1;
        void Play(int tick, SfxCue cue)
        {
            if (played.Add((tick, cue)))
                cues.Add((tick, cue));
        }
        void Cast(string spellId, BattleEvent e)
        {
            // A spell with no known type sounds nothing.
            if (spellType(spellId) is { } type)
                Play(e.Tick, ForType(type));
        }
        foreach (var e in events)
        {
            switch (e)
            {
                // A swing or a landed projectile sounds nothing on its own; the following hit
                // does.
                case UnitAttacked or ProjectileStruck:
                    strikeTick = e.Tick;
                    continue;
                case SpellCast cast:
                    strikeTick = e.Tick;
                    // Transform sounds a cue of its own rather than its type's.
                    if (cast.SpellId == SimConstants.TransformSpellId)
                        Play(e.Tick, SfxCue.Transform);
                    else
                        Cast(cast.SpellId, e);
                    continue;
                case TriggerFired fired:
                    strikeTick = e.Tick;
                    Cast(fired.EffectId, e);
                    continue;
                case SpellRepeated repeated:
                    strikeTick = e.Tick;
                    Cast(repeated.SpellId, e);
                    continue;
                case StatusHurt hurt:
                    poisoned.Add(hurt.UnitId);
                    Play(e.Tick, SfxCue.StatusTick);
                    continue;
                case DamageDealt damage:
                    // A status's own damage was already sounded by its StatusHurt.
                    // Any other hit on the strike's tick sounds by how well it landed;
                    // one off that tick sounds as a status tick.
                    if (poisoned.Remove(damage.TargetId))
                        continue;
                    // This compares the damage event's own Tick with the strike's.
                    Play(e.Tick, damage.Tick != strikeTick ? SfxCue.StatusTick : ForHit(damage));
                    continue;
                case UnitDied:
                    Play(e.Tick, SfxCue.Faint);
                    continue;
                case PotionUsed:
                    Play(e.Tick, SfxCue.Collect);
                    continue;
                case UnitGrew:
                    Play(e.Tick, SfxCue.Evolve);
                    continue;
                case StatusApplied or UnitStunned or DotApplied or UnitBlinded:
                    Play(e.Tick, SfxCue.StatusApplied);
                    continue;
                case SpellMissed:
                    Play(e.Tick, SfxCue.HitBlocked);
                    continue;
                default:
                    continue;
            }
        }
        return cues;
    }
}
