using MonsterChess.Sim;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Playback;

/// <summary>
/// Maps the simulator's discrete, tick-stamped event stream to any continuous moment of battle. It owns
/// no clock: the driver asks for a tick and gets back what the arena should look like then. Playback
/// only reads the recording and never changes simulation results.
///
/// Melee and ranged attacks are told apart by the distance between attacker and target on the board,
/// never by species.
/// </summary>
public sealed class BattlePlayback
{
    // Where Mewtwo's sudden-death strikes come from.
    public static readonly BoardPoint MewtwoSpot = new(-1.0, 6.75);

    private readonly int endedAt;
    private readonly Team winner;
    private readonly List<UnitTrack> tracks = [];
    private readonly List<TimedDamageNumber> damageNumbers = [];
    private readonly List<TimedAttack> attacks = [];
    private readonly List<TimedSpellName> spellNames = [];
    private readonly List<TimedCasterEffect> casterEffects = [];
    private readonly List<TimedCharge> charges = [];
    private readonly List<TimedSpellHit> spellHits = [];
    private readonly List<TimedHeal> heals = [];
    private readonly List<TimedPulse> pulses = [];
    private readonly List<TimedSummon> summons = [];
    private readonly List<TimedWalk> walks = [];
    private readonly List<int> catastrophes = [];
    private readonly SceneryTrack scenery = new();

    /// <summary>True if the recording holds a Mewtwo sudden-death strike.</summary>
    public bool ReachedSuddenDeath { get; private set; }

    public BattlePlayback(IReadOnlyList<BattleEvent> events)
    {
        var byId = new Dictionary<int, UnitTrack>();
        var hexOf = new Dictionary<int, Hex>();
        var lastSpell = new Dictionary<int, string>();
        var strikeBy = new Dictionary<int, (int Tick, BoardPoint At)>();
        BattleEnded? end = null;
        OpenCast? current = null;
        // The open charge of each caster; a new cast or the caster's death ends it early.
        var chargeOf = new Dictionary<int, int>();

        for (var i = 0; i < events.Count; i++)
        {
            // A cast ends at the first event that is not part of it: only same-tick payload events
            // keep it open, so the spell name never leaks onto later hits.
            if (current is not null && !Continues(current, events[i])) current = null;
            switch (events[i])
            {
                case UnitSpawned spawned:
                    var track = new UnitTrack(spawned.UnitId, spawned.Team, spawned.SpeciesId,
                        spawned.MaxHp, spawned.EnergyMax, HexLayout.ToPoint(spawned.At), spawned.Tick);
                    byId.Add(spawned.UnitId, track);
                    tracks.Add(track);
                    hexOf[spawned.UnitId] = spawned.At;
                    // Units present at tick 0 are the starting board and get no summon effect.
                    // Later spawns get one that starts 12 ticks early, so the effect is already
                    // under way when the unit appears.
                    if (spawned.Tick > 0)
                        summons.Add(new TimedSummon(spawned.Tick - PlaybackTiming.SummonLeadTicks,
                            HexLayout.ToPoint(spawned.At)));
                    break;

                case UnitMoved moved:
                    byId[moved.UnitId].AddMove(moved.Tick, HexLayout.ToPoint(moved.From),
                        HexLayout.ToPoint(moved.To));
                    byId[moved.UnitId].AddTurn(moved.Tick,
                        Direction(HexLayout.ToPoint(moved.From), HexLayout.ToPoint(moved.To)));
                    hexOf[moved.UnitId] = moved.To;
                    scenery.AddStep(moved.To, moved.Tick);
                    break;

                case UnitAttacked attack:
                {
                    var attacker = byId[attack.AttackerId];
                    var target = byId[attack.TargetId];
                    // The attacker settles as charging and the target does not. SettleBy is called
                    // before AddTurn and the motions at this tick.
                    attacker.SettleBy(attack.Tick, charging: true);
                    target.SettleBy(attack.Tick, charging: false);
                    var from = hexOf[attack.AttackerId];
                    var to = hexOf[attack.TargetId];
                    var fromPoint = HexLayout.ToPoint(from);
                    var toPoint = HexLayout.ToPoint(to);
                    var heading = Direction(fromPoint, toPoint);
                    // Distance 1 is a melee strike; anything longer is a ranged shot. Never a
                    // species name.
                    var melee = Hex.Distance(from, to) <= 1;
                    attacker.AddTurn(attack.Tick, heading);
                    attacker.AddAttackMotion(attack.Tick, heading, melee);
                    // Only the latest strike per target is kept. The DamageDealt that follows on
                    // the same tick uses it as the recoil origin.
                    strikeBy[attack.TargetId] = (attack.Tick, fromPoint);
                    if (melee) attacker.AddLunge(attack.Tick, heading);
                    attacks.Add(new TimedAttack(attack.Tick, fromPoint, toPoint, heading,
                        attacker.SpeciesAt(attack.Tick), melee));
                    break;
                }

                case DamageDealt damage:
                {
                    var struckAt = HexLayout.ToPoint(hexOf[damage.TargetId]);
                    // The victim recoils away from whoever struck it: a strike on the same tick, else
                    // the open cast's origin. With no known source it recoils without a heading.
                    var source = strikeBy.TryGetValue(damage.TargetId, out var last)
                                 && last.Tick == damage.Tick
                        ? last.At
                        : current is null
                            ? (BoardPoint?)null
                            : current.From ?? HexLayout.ToPoint(hexOf[current.CasterId]);
                    byId[damage.TargetId].AddHitMotion(damage.Tick,
                        source is { } origin ? SafeDirection(origin, struckAt) : default);
                    byId[damage.TargetId].AddDamage(damage.Tick, damage.RemainingHp);
                    // A hit that does nothing still shows when the target was immune.
                    if (damage.Amount > 0 || damage.EffectivenessSixteenths == 0)
                        damageNumbers.Add(new TimedDamageNumber(
                            damage.Tick, HexLayout.ToPoint(hexOf[damage.TargetId]),
                            damage.Amount, Classify(damage.EffectivenessSixteenths), current?.SpellId));
                    if (current is not null) AddSpellHit(current, damage.TargetId, byId, hexOf);
                    break;
                }

                case SpellCast cast:
                    // A new cast cuts that caster's own open charge at this tick.
                    EndCharge(chargeOf, cast.CasterId, cast.Tick);
                    // The caster pulses on its own body, so every cast reads as animating even when
                    // the spell has no visible payload.
                    byId[cast.CasterId].AddPulse(cast.Tick, PlaybackTiming.CastPulseTicks, 1.0);
                    byId[cast.CasterId].AddCastMotion(cast.Tick, PlaybackTiming.CastPulseTicks, 1.0);
                    current = OpenCastAt(cast.Tick, cast.CasterId, cast.SpellId, byId, hexOf);
                    break;

                case SpellTargets targets:
                    // Explicit targets mark the open cast as support.
                    if (current is not null) current = current with { Support = true };
                    foreach (var unitId in targets.UnitIds)
                        AddStatusHit(current, unitId, byId, hexOf);
                    break;

                case UnitStunned stunned:
                    byId[stunned.UnitId].SetStunned(stunned.Tick, true);
                    AddStatusHit(current, stunned.UnitId, byId, hexOf);
                    break;

                case StunEnded stunEnded:
                    byId[stunEnded.UnitId].SetStunned(stunEnded.Tick, false);
                    break;

                case DotApplied dot:
                    byId[dot.UnitId].SetDot(dot.Tick, dot.Type);
                    // Remember the spell that put the DoT on, so its later pulses name it.
                    if (current is not null) lastSpell[dot.UnitId] = current.SpellId;
                    AddStatusHit(current, dot.UnitId, byId, hexOf);
                    break;

                case DotPulsed pulsed:
                    // A pulse is named by the spell that applied the DoT; one with no known spell
                    // shows nothing.
                    if (lastSpell.TryGetValue(pulsed.UnitId, out var spellId))
                        pulses.Add(new TimedPulse(pulsed.Tick, HexLayout.ToPoint(hexOf[pulsed.UnitId]),
                            spellId, pulsed.UnitId));
                    break;

                case StatusHurt hurt when hurt.Condition is StatusCondition.Burn or StatusCondition.Poison:
                    // Burn and poison damage pulse under the condition's own name.
                    var condition = hurt.Condition == StatusCondition.Burn ? ConditionPulse.Burn : ConditionPulse.Poison;
                    pulses.Add(new TimedPulse(hurt.Tick, HexLayout.ToPoint(hexOf[hurt.UnitId]),
                        condition, hurt.UnitId));
                    break;

                case DotEnded dotEnded:
                    byId[dotEnded.UnitId].SetDot(dotEnded.Tick, null);
                    break;

                case StatusApplied status:
                    byId[status.UnitId].SetStatus(status.Tick, status.Condition);
                    AddStatusHit(current, status.UnitId, byId, hexOf);
                    break;

                case StatusResisted resisted:
                    // The status was resisted, but the target still counts as struck by the cast.
                    AddStatusHit(current, resisted.UnitId, byId, hexOf);
                    break;

                case StatusEnded statusEnded:
                    byId[statusEnded.UnitId].SetStatus(statusEnded.Tick, StatusCondition.None);
                    break;

                case StatusCleared cleared:
                    byId[cleared.UnitId].SetStatus(cleared.Tick, StatusCondition.None);
                    byId[cleared.UnitId].SetBlind(cleared.Tick, 0);
                    break;

                case UnitTransformed transformed:
                    byId[transformed.UnitId].AddTransform(transformed.Tick, transformed.SpeciesId,
                        transformed.MaxHp, transformed.EnergyMax);
                    break;

                case UnitGrew grew:
                    byId[grew.UnitId].AddGrowth(grew.Tick, grew.MaxHp, grew.Hp);
                    break;

                case UnitBlinded blinded:
                    byId[blinded.UnitId].SetBlind(blinded.Tick, blinded.Chance);
                    AddStatusHit(current, blinded.UnitId, byId, hexOf);
                    break;

                case BlindEnded blindEnded:
                    byId[blindEnded.UnitId].SetBlind(blindEnded.Tick, 0);
                    break;

                case UnitEmpowered empowered:
                    byId[empowered.UnitId].SetEmpower(empowered.Tick, empowered.Percent, empowered.Type);
                    break;

                case EmpowerEnded empowerEnded:
                    byId[empowerEnded.UnitId].SetEmpower(empowerEnded.Tick, 0, null);
                    break;

                case SpellMissed missed:
                    // Nothing lands: the target shows a miss instead of a damage number.
                    damageNumbers.Add(new TimedDamageNumber(
                        missed.Tick, HexLayout.ToPoint(hexOf[missed.TargetId]),
                        0, Effectiveness.Miss, missed.SpellId));
                    break;

                case EnergyChanged energy:
                    byId[energy.UnitId].SetEnergy(energy.Tick, energy.Energy);
                    break;

                case CastCutChanged cut:
                    byId[cut.UnitId].SetCastCut(cut.Tick, cut.Cut);
                    break;

                case ShieldChanged shield:
                    byId[shield.UnitId].SetShield(shield.Tick, shield.Points);
                    break;

                case UnitBuffed buffed:
                    byId[buffed.UnitId].SetBuff(buffed.Tick, buffed.Stat, buffed.TotalPercent);
                    break;

                case UnitHealed healed:
                    byId[healed.UnitId].AddHeal(healed.Tick, healed.RemainingHp);
                    heals.Add(new TimedHeal(healed.Tick,
                        HexLayout.ToPoint(hexOf[healed.UnitId]), healed.Amount));
                    break;

                case PotionUsed potion:
                    byId[potion.UnitId].AddHeal(potion.Tick, potion.RemainingHp);
                    heals.Add(new TimedHeal(potion.Tick,
                        HexLayout.ToPoint(hexOf[potion.UnitId]), potion.Amount));
                    break;

                case TriggerFired trigger:
                    // The actor "casts" the reaction: a smaller wind-up pulse plus a named cast card.
                    byId[trigger.UnitId].AddPulse(trigger.Tick, PlaybackTiming.TriggerPulseTicks, PlaybackTiming.TriggerPulseStrength);
                    byId[trigger.UnitId].AddCastMotion(trigger.Tick, PlaybackTiming.TriggerPulseTicks, PlaybackTiming.TriggerPulseStrength);
                    // A reaction opens a cast just like a spell, so its same-tick damage and
                    // statuses are credited to the trigger's effect.
                    current = OpenCastAt(trigger.Tick, trigger.UnitId, trigger.EffectId, byId, hexOf);
                    break;

                case SpellCharging charging:
                    byId[charging.CasterId].SettleBy(charging.Tick, charging: false);
                    // This stores an index into charges. Entries are only replaced and never
                    // removed, so the index stays valid until EndCharge uses it.
                    chargeOf[charging.CasterId] = charges.Count;
                    charges.Add(new TimedCharge(charging.Tick, charging.Tick + charging.Ticks,
                        HexLayout.ToPoint(hexOf[charging.CasterId]), charging.SpellId, charging.CasterId));
                    break;

                case SpellRepeated repeated:
                    // The same cast fires again: its hits are collected anew, but there is no fresh
                    // name card, body animation or caster pulse.
                    current = OpenCastAt(repeated.Tick, repeated.CasterId, repeated.SpellId,
                        byId, hexOf, announce: false);
                    break;

                case UnitDied died:
                    // A dying caster's charge arc stops at the death tick.
                    EndCharge(chargeOf, died.UnitId, died.Tick);
                    byId[died.UnitId].MarkDied(died.Tick);
                    scenery.AddDeath(byId[died.UnitId].Team, died.Tick);
                    break;

                case ProjectileLaunched launched:
                    walks.Add(new TimedWalk(launched.Tick, HexLayout.ToPoint(launched.From),
                        launched.Direction, launched.Steps, launched.SpellId, launched.CasterId));
                    // The caster turns to face the walk.
                    byId[launched.CasterId].AddTurn(launched.Tick, Heading(launched.Direction));
                    break;

                case ProjectileStruck struck:
                    // The hits that follow belong to this walked projectile, seen from its launch point.
                    current = new OpenCast(struck.Tick, struck.CasterId, struck.SpellId,
                        new Dictionary<int, int>(), [])
                    { Struck = true, From = FindLaunchPoint(struck, hexOf) };
                    break;

                case MewtwoStrike mewtwoStrike:
                {
                    var victim = byId[mewtwoStrike.TargetId];
                    ReachedSuddenDeath = true;
                    victim.SettleBy(mewtwoStrike.Tick, charging: false);
                    var at = HexLayout.ToPoint(hexOf[mewtwoStrike.TargetId]);
                    // The bolt heading runs from MewtwoSpot to the victim, and strikeBy makes the
                    // victim's same-tick damage recoil away from that spot.
                    var bolt = Direction(MewtwoSpot, at);
                    strikeBy[mewtwoStrike.TargetId] = (mewtwoStrike.Tick, MewtwoSpot);
                    spellHits.Add(new TimedSpellHit(mewtwoStrike.Tick, MewtwoSpot, at, bolt,
                        MewtwoSpellId(mewtwoStrike.Type)));
                    break;
                }

                case MewtwoCatastrophe catastrophe:
                    catastrophes.Add(catastrophe.Tick);
                    break;

                case BattleEnded ended:
                    end = ended;
                    break;
            }
        }

        // Without BattleEnded there is no end tick or winner, so an unfinished recording is
        // rejected here, after every event has been read.
        if (end is null)
            throw new ArgumentException("The event stream has no BattleEnded; only finished battles can be played back.",
                nameof(events));

        // Charges still open when the battle ends stop there.
        foreach (var chargeIndex in chargeOf.Values.ToList())
            EndCharge(chargeOf, charges[chargeIndex].CasterId, end.Tick);

        // Sorting by Id gives frames a unit order that does not depend on the order of spawn
        // events.
        tracks.Sort(static (a, b) => a.Id.CompareTo(b.Id));
        // Every step, death and spell mark has been added by now; Seal comes before any Sample.
        scenery.Seal();
        endedAt = end.Tick;
        winner = end.Winner;
        // Playback runs on until the last effect has faded.
        EndTick = new[]
        {
            spellHits.Select(static hit => hit.Start + PlaybackTiming.SpellFlightTicks + PlaybackTiming.SpellEffectTicks).Append(0).Max(),
            endedAt + new[] { 24, 18, 30, 36 }.Max(),
            summons.Select(static summon => summon.Start + PlaybackTiming.SummonTicks).Append(0).Max(),
            walks.Where(static walk => walk.Steps > 0)
                 .Select(static walk => walk.Start + walk.Steps * SimConstants.WalkStepTicks + 36)
                 .Append(0).Max(),
        }.Max();
    }

    /// <summary>The last tick at which the encounter still looks different sample to sample.</summary>
    public double EndTick { get; }

    /// <summary>The arena at a given tick, interpolated between the two adjoining recorded moments.</summary>
    public PlaybackFrame Sample(double tick)
    {
        // Ticks outside 0..EndTick are clamped, so early or late requests show the first or the
        // final arena.
        var t = Math.Clamp(tick, 0, EndTick);
        var units = new UnitFrame[tracks.Count];
        for (var i = 0; i < tracks.Count; i++)
            units[i] = tracks[i].Sample(t);
        // The winner is reported only once the sampled tick reaches the recorded end; before that
        // it is null.
        return new PlaybackFrame(t, units, EffectsAt(t), t >= endedAt ? winner : null, scenery.Sample(t));
    }

    /// <summary>
    /// The effectiveness tag for a damage number, from the engine's effectiveness in sixteenths.
    /// </summary>
    internal static Effectiveness Classify(int eff16) => eff16 switch
    {
        0 => Effectiveness.Immune,
        < 16 => Effectiveness.Resisted,
        16 => Effectiveness.Neutral,
        _ => Effectiveness.Super,
    };

    // The unit vector from one point towards another.
    private static BoardPoint Direction(BoardPoint from, BoardPoint to) =>
        (to - from) * (1.0 / from.DistanceTo(to));

    // The spell named for each element Mewtwo can strike with.
    private static string MewtwoSpellId(ElementType type) => type switch
    {
        ElementType.Water => "water_gun",
        ElementType.Electric => "thunderbolt",
        ElementType.Fire => "fire_blast",
        ElementType.Grass => "energy_ball",
        _ => throw new ArgumentOutOfRangeException(nameof(type),
            type, "Mewtwo only strikes with Water, Electric, Fire or Grass."),
    };

    /// <summary>
    /// Below 1e-9 the two points count as the same; the zero vector is returned instead of a
    /// division by that distance.
    /// </summary>
    private static BoardPoint SafeDirection(BoardPoint from, BoardPoint to) =>
        from.DistanceTo(to) < 1e-9 ? default : Direction(from, to);

    /// <summary>The unit screen heading a walk direction points along.</summary>
    public static BoardPoint Heading(WalkDirection direction) => direction switch
    {
        WalkDirection.Right => new BoardPoint(1, 0),
        WalkDirection.Left => new BoardPoint(-1, 0),
        WalkDirection.Down => new BoardPoint(0, -1),
        WalkDirection.Up => new BoardPoint(0, 1),
        _ => default,
    };

    /// <summary>
    /// Screen distance of one projectile step: horizontal steps span the wider pitch, all others 1.5.
    /// </summary>
    public static double WalkStepLength(WalkDirection direction) =>
        direction is WalkDirection.Right or WalkDirection.Left ? Math.Sqrt(3) : 1.5;

    // The cast reads from where the projectile was released: the walk of the same caster and spell
    // whose step schedule lands on this tick, else the caster's own cell.
    private BoardPoint? FindLaunchPoint(ProjectileStruck e, Dictionary<int, Hex> hexOf)
    {
        foreach (var walk in walks)
        {
            if (walk.CasterId != e.CasterId || walk.SpellId != e.SpellId) continue;
            var step = e.Tick - walk.Start;
            // A walked projectile lands on a new cell every 6 ticks, so a strike belongs to a walk
            // only on one of those step ticks. For example, Start 100 with Steps 3 matches ticks
            // 106, 112 and 118, but not 100 or 124.
            if (step > 0 && step <= walk.Steps * SimConstants.WalkStepTicks
                         && step % SimConstants.WalkStepTicks == 0)
                return walk.From;
        }

        // With no matching walk the hit reads from the caster's current cell. It is null only when
        // the caster was never placed.
        return hexOf.TryGetValue(e.CasterId, out var hex) ? HexLayout.ToPoint(hex) : null;
    }

    /// <summary>
    /// Whether <paramref name="e"/> extends the open cast: only events on the cast's own tick that carry
    /// its payload (transform, damage, shield, immunity, stun, DoT, status, heal, buff, blind, empower,
    /// targets, cleansing) keep it open.
    /// </summary>
    private static bool Continues(OpenCast cast, BattleEvent e)
    {
        var sameTick = e.Tick == cast.Tick;
        // The `or` patterns all bind inside the single `is` test, so this reads as sameTick && (e
        // is one of the listed types). A listed event on a later tick closes the cast, and so does
        // any unlisted event on the same tick, such as a second SpellCast.
        return sameTick && e is UnitTransformed or DamageDealt or ShieldChanged or UnitImmune
                   or UnitStunned or DotApplied or StatusApplied or StatusResisted or UnitHealed
                   or UnitBuffed or UnitBlinded or UnitEmpowered or SpellTargets or StatusCleared;
    }

    private OpenCast OpenCastAt(int tick, int casterId, string spellId,
        Dictionary<int, UnitTrack> byId, Dictionary<int, Hex> hexOf, bool announce = true)
    {
        byId[casterId].SettleBy(tick, charging: false);
        var at = HexLayout.ToPoint(hexOf[casterId]);
        if (announce)
        {
            // Each name card stacks a notch above the names already announced on that tick.
            var stack = spellNames.Count(name => name.Start == tick);
            spellNames.Add(new TimedSpellName(tick, at, spellId, stack));
        }

        casterEffects.Add(new TimedCasterEffect(tick, at, spellId, casterId));
        return new OpenCast(tick, casterId, spellId,
            new Dictionary<int, int>(), []);
    }

    private void AddSpellHit(OpenCast cast, int victimId,
        Dictionary<int, UnitTrack> byId, Dictionary<int, Hex> hexOf)
    {
        if (cast.Struck)
        {
            // A walked projectile marks each victim once.
            if (cast.Victims.Add(victimId))
                scenery.AddSpellHit(hexOf[victimId], cast.SpellId, cast.Tick);
            return;
        }

        // A cast never draws a hit on its own caster.
        if (victimId == cast.CasterId) return;
        byId[victimId].SettleBy(cast.Tick, charging: false);
        var from = hexOf[cast.CasterId];
        var to = hexOf[victimId];
        var fromPoint = HexLayout.ToPoint(from);
        var toPoint = HexLayout.ToPoint(to);
        var heading = Direction(fromPoint, toPoint);
        // Only the first victim of a non-support cast turns the caster. Later victims of the same
        // cast leave the heading where the first one set it.
        if (cast.Victims.Count == 0 && !cast.Support) byId[cast.CasterId].AddTurn(cast.Tick, heading);
        // HitsPerVictim holds hits already drawn per victim; a missing key means this is the
        // first, slot 0.
        var slot = cast.HitsPerVictim.GetValueOrDefault(victimId);
        cast.HitsPerVictim[victimId] = slot + 1;
        cast.Victims.Add(victimId);
        // Repeated hits on one victim land a few ticks apart.
        var hitAt = cast.Tick + slot * 4;
        spellHits.Add(new TimedSpellHit(hitAt, fromPoint, toPoint, heading, cast.SpellId));
        if (!cast.Support) scenery.AddSpellHit(to, cast.SpellId, hitAt);
    }

    // A charge ends early when its caster casts or dies.
    private void EndCharge(Dictionary<int, int> chargeOf, int casterId, int tick)
    {
        // Remove takes the caster out of chargeOf. A second cast or a death with no open charge
        // then does nothing, and one charge is never cut twice.
        if (!chargeOf.Remove(casterId, out var index)) return;
        // Math.Min keeps the charge's scheduled end when the cast or death comes after it. An
        // early interruption only ever shortens the arc and never lengthens it.
        charges[index] = charges[index] with { End = Math.Min(charges[index].End, tick) };
    }

    private void AddStatusHit(OpenCast? cast, int victimId,
        Dictionary<int, UnitTrack> byId, Dictionary<int, Hex> hexOf)
    {
        // A victim already struck by this cast, for example by its DamageDealt, gets no second
        // beam for the status that rides on the same hit. With no open cast, status events draw
        // nothing.
        if (cast is not null && !cast.Victims.Contains(victimId)) AddSpellHit(cast, victimId, byId, hexOf);
    }

    private List<EffectFrame> EffectsAt(double tick)
    {
        var effects = new List<EffectFrame>();

        // The strikes come first so the spell names and cast cards added after them
        // paint above them.
        foreach (var attack in attacks)
        {
            var age = tick - attack.Start;
            if (attack.Melee)
            {
                // age/8 runs from 0 to just below 1 across the 8-tick swipe.
                if (age is >= 0 and < PlaybackTiming.SwipeTicks)
                    effects.Add(new Swipe(attack.To, attack.Heading, attack.SpeciesId,
                        age / PlaybackTiming.SwipeTicks));
            }
            else if (age is >= 0 and < 6)
            {
                // A shot flies for 6 ticks and then shows its impact for the next 6, for 12 ticks
                // in all.
                var progress = age / 6;
                effects.Add(new Shot(BoardPoint.Lerp(attack.From, attack.To, progress),
                    attack.Heading, attack.SpeciesId, progress));
            }
            else if (age is >= 6 and < 12)
            {
                var progress = (age - 6) / 6;
                effects.Add(new ShotHit(attack.To, attack.Heading, attack.SpeciesId, progress));
            }
        }

        foreach (var hit in spellHits)
        {
            var age = tick - hit.Start;
            if (age is >= 0 and < PlaybackTiming.SpellFlightTicks + PlaybackTiming.SpellEffectTicks)
                effects.Add(new SpellHit(hit.From, hit.To, hit.Heading, hit.SpellId, age));
        }

        foreach (var name in spellNames)
        {
            var progress = (tick - name.Start) / PlaybackTiming.SpellNameTicks;
            if (progress is >= 0 and < 1) effects.Add(new SpellName(name.At, name.SpellId, progress, name.Stack));
        }

        foreach (var cast in casterEffects)
        {
            var age = tick - cast.Start;
            if (age is >= 0 and < 36)
                effects.Add(new SpellCasterEffect(cast.At, cast.SpellId, age, cast.CasterId));
        }

        foreach (var charge in charges)
        {
            // The charge is shown on [Start, End). A charge ended at its own start tick never
            // appears.
            if (tick >= charge.Start && tick < charge.End)
                effects.Add(new SpellChargeEffect(charge.At, charge.SpellId,
                    tick - charge.Start, charge.CasterId));
        }

        foreach (var pulse in pulses)
        {
            var age = tick - pulse.Start;
            if (age is >= 0 and < 36)
                effects.Add(new ConditionPulse(pulse.At, pulse.Source, pulse.UnitId, age));
        }

        foreach (var heal in heals)
        {
            var progress = (tick - heal.Start) / PlaybackTiming.DamageNumberTicks;
            if (progress is >= 0 and < 1) effects.Add(new HealNumber(heal.At, heal.Amount, progress));
        }

        foreach (var number in damageNumbers)
        {
            var progress = (tick - number.Start) / PlaybackTiming.DamageNumberTicks;
            if (progress is >= 0 and < 1)
                effects.Add(new DamageNumber(number.At, number.Amount, number.Effectiveness, progress,
                    number.SpellId));
        }

        foreach (var summon in summons)
        {
            var age = tick - summon.Start;
            if (age is >= 0 and < PlaybackTiming.SummonTicks)
                effects.Add(new SummonEffect(summon.At, age));
        }

        foreach (var walk in walks)
        {
            // Walks with no steps draw nothing and add nothing to EndTick.
            if (walk.Steps <= 0) continue;
            var age = tick - walk.Start;
            var span = walk.Steps * SimConstants.WalkStepTicks;
            var heading = Heading(walk.Direction);
            var stepLength = WalkStepLength(walk.Direction);
            // The head is still drawn at age == span, on the final cell.
            if (age >= 0 && age <= span)
            {
                // The position moves continuously, by age/6 steps of stepLength each. For a
                // horizontal walk at age 9, it is 1.5 × √3 ≈ 2.6 from From.
                var position = walk.From + heading * (age / SimConstants.WalkStepTicks) * stepLength;
                effects.Add(new WalkEffect(position, walk.Direction, walk.SpellId, age));
            }

            // The trail: each cell the walk has left keeps a fading spark.
            for (var step = 1; step <= walk.Steps; step++)
            {
                // left is how long ago the walk passed step `step`. Each cell's spark lasts 36
                // ticks after that.
                var left = age - step * SimConstants.WalkStepTicks;
                if (left is >= 0 and < 36)
                    effects.Add(new WalkTrail(walk.From + heading * step * stepLength,
                        walk.SpellId, left));
            }
        }

        // The flash is full-screen, so no position is stored, only the tick.
        foreach (var flashAt in catastrophes)
        {
            var age = tick - flashAt;
            if (age is >= 0 and < PlaybackTiming.CatastropheTicks)
                effects.Add(new CatastropheFlash(age));
        }

        return effects;
    }

    private readonly record struct TimedSpellName(int Start, BoardPoint At, string SpellId, int Stack);

    // The marker on the caster of a cast or reaction.
    private readonly record struct TimedCasterEffect(int Start, BoardPoint At, string SpellId,
        int CasterId);

    // One charge's arc, from the SpellCharging tick until it runs out, the caster casts or dies.
    private readonly record struct TimedCharge(int Start, int End, BoardPoint At, string SpellId,
        int CasterId);

    // One spell hit's beam from source to target; Heading is the source-to-target unit vector.
    private readonly record struct TimedSpellHit(
        int Start, BoardPoint From, BoardPoint To, BoardPoint Heading, string SpellId);

    private readonly record struct TimedDamageNumber(
        int Start, BoardPoint At, int Amount, Effectiveness Effectiveness, string? SpellId);

    private readonly record struct TimedHeal(int Start, BoardPoint At, int Amount);

    private readonly record struct TimedPulse(int Start, BoardPoint At, string Source, int UnitId);

    private readonly record struct TimedSummon(int Start, BoardPoint At);

    private readonly record struct TimedWalk(int Start, BoardPoint From,
        WalkDirection Direction, int Steps, string SpellId, int CasterId);

    // One strike: a melee swipe at the target, or a ranged shot between the two cells.
    private readonly record struct TimedAttack(
        int Start, BoardPoint From, BoardPoint To, BoardPoint Heading,
        string SpeciesId, bool Melee);

    // While a cast is open, further status and damage hits belong to it. Struck marks a walked
    // projectile with its launch point in From; Support marks a cast with explicit targets, whose
    // hits neither turn the caster nor leave scenery marks.
    private sealed record OpenCast(int Tick, int CasterId, string SpellId,
        Dictionary<int, int> HitsPerVictim, HashSet<int> Victims)
    {
        /// <summary>
        /// Struck and From are set only for projectile strikes. Any other cast keeps From null and
        /// uses the caster's cell.
        /// </summary>
        public bool Struck { get; init; }
        public BoardPoint? From { get; init; }
        /// <summary>
        /// Once set, Support stays on for the rest of the cast, including hits added before the
        /// SpellTargets event.
        /// </summary>
        public bool Support { get; init; }
    }
}
