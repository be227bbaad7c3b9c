#nullable disable
using System;
using System.Collections.Generic;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Sim.Units;

/// <summary>
/// A live monster on the board: current HP, its <see cref="Hex"/> position, the attack/move timer
/// state, and the energy/move-rest machinery (COMBAT_RULES.md §2.1–§2.3, PROTOCOL_DESIGN.md §5.5).
/// </summary>
/// <remarks>
/// Cooldowns count down from the unit's interval; an action is ready at zero and resets to the interval
/// when it fires. The engine reads these counters to decide what happens on a tick.
/// </remarks>
public sealed class Unit
{
    /// <summary>
    /// Ticks until the next burn/poison damage pulse — reset to 30 when a condition is applied and after
    /// each pulse.
    /// </summary>
    private int statusDamageCountdown;

    /// <summary>
    /// The per-pulse damage of the single internal DoT slot. Applying a new DoT
    /// simply overwrites the slot (<see cref="ApplyDot"/>).
    /// </summary>
    private int dotDamage;

    /// <summary>
    /// The element effectiveness the DoT's pulses deal under, so elemental resistance/vulnerability
    /// applies to each one (COMBAT_RULES.md §4).
    /// </summary>
    private int dotEffectiveness;

    /// <summary>Pulses still to deal (set by <see cref="ApplyDot"/>).</summary>
    private int dotPulsesLeft;

    /// <summary>Ticks until the next pulse is dealt — 15 between pulses (COMBAT_RULES.md §10.3).</summary>
    private int dotCountdown;

    /// <summary>
    /// The healing percent of the DoT slot's drain: each pulse that removes HP
    /// heals the <see cref="DotDrainer"/> for this percent of it. Zero makes the DoT a plain one.
    /// </summary>
    private int dotDrainPercent;

    /// <summary>
    /// Scaled damage a unit's nudges banked but that didn't make a whole energy point — carried to its next
    /// nudge at the same per-HP rate, so splitting damage can never beat any one blow (COMBAT_RULES.md §2.3).
    /// Always below the unit's max HP.
    /// </summary>
    private int energyRemainder;

    /// <summary>
    /// HP a unit has taken this tick, deferring its target's energy gain (COMBAT_RULES.md §2.3: "as each
    /// bites into its health"); folded into energy once the tick's pass over the units has finished.
    /// </summary>
    private int pendingDamage;

    /// <summary>Blows a unit landed this tick, for simultaneous signals that add no damage (<see cref="RegisterBlow"/>).</summary>
    private int pendingBlows;

    /// <summary>
    /// Rests left on each configured move slot (index-aligned with <see cref="UnitSpec.Moves"/>); zero means
    /// ready. Re-sized at each transformation.
    /// </summary>
    private int[] moveRests;

    /// <summary>Read-only view over <see cref="moveRests"/> — handed out so callers can't inject a different array.</summary>
    private IReadOnlyList<int> moveRestsView;

    /// <summary>The percent of its normal damage the channel's hit deals; 100 by default.</summary>
    internal int ChannelDamagePercent { get; set; } = 100;

    /// <summary>
    /// The live source-keyed stat holds (buffs and debuffs) the buff totals are summed from. Lives off
    /// <see cref="EffectiveSpec"/> so status/transformation rebuilds cannot clobber a hold.
    /// </summary>
    private readonly List<Modifier> modifiers = [];

    /// <summary>Index of the move currently mid-cast (or awaiting Cast_Complete), or -1 when none (COMBAT_RULES.md §2.2 point 2).</summary>
    private int pendingIndex = -1;

    /// <summary>Creates a unit at full health for a given <paramref name="team"/> and behavioural <paramref name="spec"/>.</summary>
    /// <param name="id">Stable identifier assigned by the engine at spawn.</param>
    /// <param name="team">The side this unit fights for.</param>
    /// <param name="spec">Combat-relevant configuration (snapshotted at battle start).</param>
    /// <param name="position">Starting position on the hex map.</param>
    public Unit(int id, Team team, UnitSpec spec, Hex position)
    {
        // Effective spec starts as the raw spec; RebuildEffectiveSpec replaces it only once a
        // buff, debuff or burn is live.
        Id = id;
        Team = team;
        Spec = spec;
        Position = position;
        CurrentHp = spec.Stats.MaxHp;
        Alive = true;
        EffectiveSpec = spec;
        // A unit that can transform starts with a full meter; every other unit starts at zero
        // energy.
        if (spec.TransformInto != null)
        {
            CurrentEnergy = spec.Stats.EnergyMax;
        }

        // A spec without moves gets an empty rest array, so PickMove returns null and CastCut
        // yields 0 rather than indexing Spec.Moves.
        moveRests = new int[spec.Moves?.Count ?? 0];
        moveRestsView = Array.AsReadOnly(moveRests);
    }

    /// <summary>Stable identifier assigned by the engine at spawn.</summary>
    public int Id { get; }

    /// <summary>The side this unit fights for — drives enemy/ally targeting and the objective outcome.</summary>
    public Team Team { get; }

    /// <summary>The battle's current weather, set when the unit is created.</summary>
    public Weather Weather { get; init; }

    /// <summary>Combat-relevant configuration for this unit (a projection of a roster <c>Instance</c>).</summary>
    public UnitSpec Spec { get; private set; }

    /// <summary>Current position on the hex map. Settable so movement/transformation can relocate it (COMBAT_RULES.md §2.2 e).</summary>
    public Hex Position { get; internal set; }

    /// <summary>Current hit points; reaches 0 on defeat.</summary>
    public int CurrentHp { get; private set; }

    /// <summary>Ticks until the unit may act again. See the class remarks for the cooldown model.</summary>
    public int AttackCooldown { get; internal set; }

    /// <summary>Ticks until the unit may move again.</summary>
    public int MoveCooldown { get; internal set; }

    /// <summary>False once <see cref="CurrentHp"/> hits 0; dead units leave the battle (and their placements).</summary>
    public bool Alive { get; private set; }

    /// <summary>Remaining ticks of stun; while nonzero the unit can't move or attack (COMBAT_RULES.md §11 Status conditions).</summary>
    public int StunTicks { get; private set; }

    /// <summary>Remaining ticks of immunity granted by traversal abilities.</summary>
    public int ImmuneTicks { get; private set; }

    /// <summary>
    /// The remaining damage a shield absorbs before it reaches HP (COMBAT_RULES.md §4).
    /// </summary>
    public int Shield { get; private set; }

    /// <summary>
    /// The live attack buff: the clamped sum of its modifiers on attack.
    /// Damage is computed from <see cref="EffectiveSpec"/>, so a buff lands the tick it is applied.
    /// </summary>
    public int AttackBuff { get; private set; }

    /// <summary>Defense counterpart of <see cref="AttackBuff"/>.</summary>
    public int DefenseBuff { get; private set; }

    /// <summary>AttackSpeed counterpart of <see cref="AttackBuff"/>.</summary>
    public int AttackSpeedBuff { get; private set; }

    /// <summary>
    /// Current status condition (PROTOCOL_DESIGN.md §5.3), or <see cref="StatusCondition.None"/> — at
    /// most one at a time (COMBAT_RULES.md §11). Exposed on get so the snapshot carries each unit's live
    /// condition (PROTOCOL_DESIGN.md §5.2 <c>Status</c>); mutate only via <see cref="ApplyStatus"/> and
    /// <see cref="TickStatus"/> so the burn rebuild and per-pulse plumbing stay consistent.
    /// </summary>
    public StatusCondition Status { get; private set; }

    /// <summary>Ticks left on the current status condition (0 when none); set by <see cref="ApplyStatus"/> and counted by <see cref="TickStatus"/>.</summary>
    public int StatusTicks { get; private set; }

    /// <summary>
    /// The blind effect (<c>config.blind</c>): the percentage chance an action
    /// the unit would take is cancelled — zero when blind is off. Persistent until <see cref="Cleanse"/>
    /// (COMBAT_RULES.md §11).
    /// </summary>
    public int BlindChance { get; private set; }

    /// <summary>
    /// Applies blind on a hit: keeps the higher chance when one is already
    /// walking.
    /// </summary>
    internal void Blind(int chance)
    {
        // Zero or negative chance throws; a weaker blind never lowers a stronger one already held.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(chance);
        BlindChance = Math.Max(BlindChance, chance);
    }

    /// <summary>Clears blind alone, leaving any status condition in place.</summary>
    internal void ClearBlind() => BlindChance = 0;

    /// <summary>
    /// Cures status and blind (COMBAT_RULES.md §11 Status conditions, §11 Blind): the status clears
    /// and — when the status was Burn — the application-time attack halving reverses with it.
    /// Returns whether anything was cured, for the caller's result frame.
    /// </summary>
    internal bool Cleanse()
    {
        // Reports a cure only when a condition or blind was actually present, so an already clean
        // unit returns false.
        var cured = Status != StatusCondition.None || BlindChance > 0;
        // Captured before Status is cleared, because the rebuild below must see Status as None to
        // restore the unhalved attack.
        var wasBurned = Status == StatusCondition.Burn;
        Status = StatusCondition.None;
        StatusTicks = 0;
        StatusSource = null;
        BlindChance = 0;
        if (wasBurned)
        {
            RebuildEffectiveSpec();
        }

        return cured;
    }

    /// <summary>
    /// The banked empower bonus percent (PROTOCOL_DESIGN.md §5.4's <c>empower_bonus_pct</c>); zero when
    /// nothing is banked.
    /// </summary>
    public int EmpowerPercent { get; private set; }

    /// <summary>The element the banked empower bonus applies to — null when it applies to any element or nothing is banked.</summary>
    public ElementType? EmpowerType { get; private set; }

    /// <summary>Banks an empower charge: the unit's next <paramref name="type"/> attack multiplies by 1 + percent/100 (replacing any banked one), keeping the type the bonus was banked with.</summary>
    internal void Empower(int percent, ElementType? type)
    {
        // Only a positive percent banks; ClearEmpower is the sole way back to zero.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(percent);

        EmpowerPercent = percent;
        EmpowerType = type;
    }

    /// <summary>Whether a banked bonus applies to a move calling for <paramref name="damageType"/> — the one-move anticipation check.</summary>
    internal bool EmpowersMove(ElementType? damageType)
    {
        // A move with no damage type never uses the charge; a null banked type matches any
        // element.
        return EmpowerPercent > 0 && damageType is { } type && (EmpowerType is null || EmpowerType == type);
    }

    /// <summary>Clears any banked charge with no strike to spend it on (the one-move window lapsed).</summary>
    internal void ClearEmpower()
    {
        EmpowerPercent = 0;
        EmpowerType = null;
    }

    /// <summary>
    /// The spec the engine uses for stats and behaviours each tick. Equals <see cref="Spec"/> with its
    /// attack and defense folded in from the live modifiers and the burn attack-halving
    /// (COMBAT_RULES.md §11 Status conditions); attack speed is folded into the interval accessors.
    /// Rebuilt whenever a modifier recounts or the spec changes.
    /// </summary>
    public UnitSpec EffectiveSpec { get; private set; }

    /// <summary>This tick's navigation target, or null when the move categories leave the unit holding
    /// (COMBAT_RULES.md §3.3) — re-picked every tick, so targets can change as fights
    /// unfold (COMBAT_RULES.md §2.1).</summary>
    internal Unit Target { get; set; }

    /// <summary>
    /// Consecutive ticks the unit wanted to move but couldn't (COMBAT_RULES.md §3.2) — the stand-still
    /// counter.
    /// </summary>
    internal int StuckTicks { get; set; }

    /// <summary>
    /// The channel counting down to its hit, or null while ready to act (PROTOCOL_DESIGN.md §10.3).
    /// </summary>
    internal IBehaviour Channel { get; set; }

    /// <summary>Whether the channel's hit is still to land (vs. having landed, awaiting a cooldown-rest tick to recover).</summary>
    internal bool ChannelCharging { get; set; }

    /// <summary>Ticks remaining on the channel — counts down to the hit, then to the attack cooldown.</summary>
    internal int ChannelTicks { get; set; }

    /// <summary>
    /// The hit face the live channel was rolled to land (PROTOCOL_DESIGN.md §10.3/§10.5).
    /// </summary>
    internal int ChannelHit { get; set; }

    /// <summary>
    /// Ticks between attacks, with the AttackSpeed buff folded in (never below 12) and paralysis (+50%) or
    /// Slow (+30%) stretching the interval after (COMBAT_RULES.md §11 Status conditions).
    /// </summary>
    public int EffectiveAttackInterval
    {
        get
        {
            // Skipping the division when no AttackSpeed buff is held keeps the raw interval, even
            // below 12. Example: interval 40 with +100 gives 20; at the -50 floor it gives 80.
            var interval = AttackSpeedBuff == 0
                ? Spec.Stats.AttackInterval
                : Math.Max(SimConstants.MinAttackInterval, Spec.Stats.AttackInterval * 100 / (100 + AttackSpeedBuff));
            // The status stretch applies after the floor of 12, so a paralysed unit can go to 18.
            return Slowed(interval);
        }
    }

    /// <summary>Ticks between moves, <see cref="EffectiveAttackInterval"/>'s counterpart.</summary>
    public int EffectiveMoveInterval => Slowed(Spec.Stats.MoveInterval);

    /// <summary>
    /// Integer percent scaling truncates. Example: interval 25 under Slow gives 32, and under
    /// Paralysis gives 37.
    /// </summary>
    private int Slowed(int interval) => Status switch
    {
        StatusCondition.Paralysis => interval * 150 / 100,
        StatusCondition.Slow => interval * 130 / 100,
        _ => interval,
    };

    /// <summary>Whether the single DoT slot is occupied. Exposed on its own (rather than only as the slot's
    /// fields) so callers stay unaware of the slot's representation.</summary>
    public bool HasDot => dotPulsesLeft > 0;

    /// <summary>The element the ticking DoT was inflicted as, or null when the slot is free (PROTOCOL_DESIGN.md §5.3).</summary>
    public ElementType? DotType { get; private set; }

    /// <summary>The per-pulse damage of the DoT slot.</summary>
    internal int DotDamage => dotDamage;

    /// <summary>The unit the slot's drain heals (null when the DoT has no drain).</summary>
    internal Unit DotDrainer { get; private set; }

    /// <summary>The unit whose ability applied the slot's DoT — the battle log's debuff "source"
    /// (PROTOCOL_DESIGN.md §5.3 CONDITION); separate from the drain target.</summary>
    internal Unit DotSource { get; private set; }

    /// <summary>
    /// Whether the slot's DoT counts as a special strike rather than plain poison.
    /// </summary>
    internal bool DotSpecial { get; private set; }

    /// <summary>The unit whose strike last inflicted a status condition on this one (null when cleansed or
    /// self-inflicted) — the battle log's debuff "source" for a condition, mirroring <see cref="DotSource"/>
    /// (PROTOCOL_DESIGN.md §5.3 CONDITION).</summary>
    internal Unit StatusSource { get; private set; }

    /// <summary>The element effectiveness the slot's pulses deal under (PROTOCOL_DESIGN.md §5.6).</summary>
    internal int DotEffectiveness => dotEffectiveness;

    /// <summary>Stuns for up to <paramref name="ticks"/>, never shortening a longer stun already in effect.</summary>
    internal void Stun(int ticks) => StunTicks = Math.Max(StunTicks, ticks);

    /// <summary>
    /// Ticks the stun down and reports whether it just came off — on the turn their action gate
    /// opens, the cooldowns re-initialize (COMBAT_RULES.md §11 Status conditions) so the timings
    /// stay deterministic.
    /// </summary>
    internal bool TickStun()
    {
        // Returns true only on the decrement that reaches zero, so the caller re-initialises
        // cooldowns exactly once per stun.
        if (StunTicks == 0)
        {
            return false;
        }

        StunTicks--;
        return StunTicks == 0;
    }

    /// <summary>Grants immunity for up to <paramref name="ticks"/>, never shortening one already in effect.</summary>
    internal void Immunize(int ticks) => ImmuneTicks = Math.Max(ImmuneTicks, ticks);

    /// <summary>
    /// Ticks the immunity down and reports whether it just came off — like <see cref="TickStun"/>.
    /// </summary>
    internal bool TickImmunity()
    {
        // Returns true once, on the tick the immunity runs out; energy gain is blocked until then.
        if (ImmuneTicks == 0)
        {
            return false;
        }

        ImmuneTicks--;
        return ImmuneTicks == 0;
    }

    /// <summary>
    /// Whether a status hit can take hold on this unit right now (COMBAT_RULES.md §11 Status conditions):
    /// a real condition, none already held, not immune from an ability, still standing, and not immune by
    /// type.
    /// </summary>
    public bool CanTakeStatus(StatusCondition condition) =>
        condition != StatusCondition.None && Status == StatusCondition.None && ImmuneTicks == 0
        && CurrentHp > 0 && !StatusConditions.IsImmune(Spec, condition);

    /// <summary>
    /// Applies a status condition for its duration (<see cref="StatusConditions.Duration"/>), starting
    /// the pulse countdown. A burn immediately rebuilds the effective spec so the attack halving lands
    /// the tick it's applied (COMBAT_RULES.md §11 Types).
    /// </summary>
    internal void ApplyStatus(StatusCondition condition, Unit source = null)
    {
        // No immunity or occupancy check happens here; callers gate with CanTakeStatus. A
        // Condition outside the Duration switch, None included, throws.
        Status = condition;
        StatusSource = source;
        StatusTicks = StatusConditions.Duration(condition);
        // Reset on every application, so the first burn or poison pulse lands 30 ticks after it
        // takes hold.
        statusDamageCountdown = SimConstants.StatusDamageInterval;
        // Only burn changes stats, so other conditions skip the rebuild; their interval stretch is
        // read live from Status.
        if (condition == StatusCondition.Burn)
        {
            RebuildEffectiveSpec();
        }
    }

    /// <summary>
    /// Ticks the live status condition: burn and poison deal a pulse of 1/16 max HP (at least 1) every
    /// 30 ticks (COMBAT_RULES.md §11, cfg.md §9.2), then the duration counts down.
    /// Returns the condition as it was going into this tick (for the result frame's
    /// <c>status_condition</c>), the damage dealt this tick (0 on an off-pulse), and whether the
    /// condition just expired. A duration that expires on a pulse tick still deals that final pulse
    /// (ticked first).
    /// </summary>
    internal (StatusCondition condition, int damage, bool expired) TickStatus()
    {
        var condition = Status;
        if (condition == StatusCondition.None)
        {
            return (StatusCondition.None, 0, false);
        }

        var pulseDamage = 0;
        // The countdown only moves for burn and poison; other conditions leave it untouched until
        // the next ApplyStatus resets it.
        if (condition is StatusCondition.Burn or StatusCondition.Poison &&
            --statusDamageCountdown == 0)
        {
            statusDamageCountdown = SimConstants.StatusDamageInterval;
            // Example: max HP 100 gives 6 per pulse (100/16 truncated); any max HP below 32 still
            // loses 1.
            pulseDamage = Math.Max(1, Spec.Stats.MaxHp / 16);
        }

        // Duration is counted after the pulse, so a 180-tick burn deals its sixth pulse on the
        // tick it expires.
        if (--StatusTicks > 0)
        {
            return (condition, pulseDamage, false);
        }

        // StatusSource is left as it is here; only Cleanse and the next ApplyStatus overwrite it.
        Status = StatusCondition.None;
        if (condition == StatusCondition.Burn)
        {
            // Status is already None, so the rebuild drops the burn halving while keeping any live
            // buffs.
            RebuildEffectiveSpec();
        }

        return (condition, pulseDamage, true);
    }

    /// <summary>
    /// Applies a DoT to the unit's single internal slot — the config-authored
    /// <c>poison</c> effect: up to <paramref name="pulses"/> pulses, each ticking
    /// <paramref name="damagePerPulse"/> HP under <paramref name="effectiveness"/>, the first after one
    /// rhythm. Applying over an occupying DoT overwrites it outright; a positive
    /// <paramref name="drainPercent"/> makes each pulse heal <paramref name="source"/>, which also names the
    /// unit whose strike applied it, and
    /// <paramref name="special"/> marks the DoT as a special strike.
    /// </summary>
    internal void ApplyDot(ElementType type, int damagePerPulse, int effectiveness, int pulses,
        Unit source = null, int drainPercent = 0, bool special = false)
    {
        // Zero damage per pulse is allowed; pulses must be at least 1, or HasDot would report an
        // empty slot.
        ArgumentOutOfRangeException.ThrowIfNegative(damagePerPulse);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(pulses);
        ArgumentOutOfRangeException.ThrowIfNegative(drainPercent);
        // A source is kept as drainer only with a positive percent, so Drain returns 0 for a plain
        // DoT even when a source is named.
        DotDrainer = drainPercent > 0 ? source : null;
        DotSource = source;
        DotSpecial = special;
        dotDrainPercent = drainPercent;
        DotType = type;
        dotDamage = damagePerPulse;
        dotEffectiveness = effectiveness;
        dotPulsesLeft = pulses;
        // Example: 3 pulses land on the 15th, 30th and 45th ticks after application.
        dotCountdown = SimConstants.DotPulseInterval;
    }

    /// <summary>
    /// Heals the DoT's drainer for the drain percent of <paramref name="removed"/> HP the slot dealt.
    /// Returns the HP actually restored; zero when there is no drainer or it is
    /// at full health.
    /// </summary>
    internal int Drain(int removed) => DotDrainer?.Heal(removed * dotDrainPercent / 100) ?? 0;

    /// <summary>
    /// Ticks the DoT slot down and reports whether a pulse just came due: <c>true</c> fires the
    /// caller's damage step. The slot empties when its last pulse has been dealt.
    /// </summary>
    internal bool TickDot()
    {
        // Free slot: nothing to count and no pulse.
        if (dotPulsesLeft == 0)
        {
            return false;
        }

        dotCountdown--;
        if (dotCountdown > 0)
        {
            return false;
        }

        dotCountdown = SimConstants.DotPulseInterval;
        dotPulsesLeft--;
        if (dotPulsesLeft == 0)
        {
            // DotType clears with the last pulse while the other slot fields stay stale; HasDot is
            // what reports occupancy.
            DotType = null;
        }

        return true;
    }

    /// <summary>
    /// Absorbs up to the carried shield from an amount of incoming damage and lowers the shield by what
    /// it absorbed; returns what's left to deal (COMBAT_RULES.md §4).
    /// </summary>
    internal int AbsorbWithShield(int amount)
    {
        // Example: shield 30 against 50 damage absorbs 30 and passes 20; against 10 it passes 0
        // and leaves 20.
        var absorbed = Math.Min(Shield, amount);
        Shield -= absorbed;
        return amount - absorbed;
    }

    /// <summary>
    /// Grants a shield of up to the effect's point total, replacing the carried shield only
    /// when the new one is stronger than what remains (COMBAT_RULES.md §4) — a top-up never
    /// downgrades. Returns whether the shield was granted (and so landed), for the caller's effect frame.
    /// </summary>
    internal bool GrantShield(int points)
    {
        // An equal or weaker grant is refused outright rather than added, so shields never stack.
        if (points <= Shield)
        {
            return false;
        }

        Shield = points;
        return true;
    }

    /// <summary>
    /// Holds a positive percent buff on the stat for the effect's duration: refreshed (the
    /// later application wins) when an identically sourced hold is already walking, and stacking with
    /// other sources up to the cap (COMBAT_RULES.md §4 buff/debuff) — the buff counterpart of
    /// <see cref="Debuff"/>. The source is the stack key. Returns the stat's new total.
    /// </summary>
    internal int Buff(BuffStat stat, int percent, string source, int ticks)
    {
        // Both Buff and Debuff take a positive percent; only the sign passed to Hold differs.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(percent);
        return Hold(stat, percent, source, ticks);
    }

    /// <summary>
    /// Holds a negative percent buff on the stat for the effect's duration: refreshed
    /// when an identically sourced hold is already walking, and stacking with other sources not below the
    /// -50 floor (COMBAT_RULES.md §4 buff/debuff). Returns the stat's new total.
    /// </summary>
    internal int Debuff(BuffStat stat, int percent, string source, int ticks)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(percent);
        return Hold(stat, -percent, source, ticks);
    }

    /// <summary>
    /// Records or refreshes a source-keyed hold (one per source and stat, the later application refreshing
    /// its percent and tick count), recounts the stats, and reports the stat's new
    /// total.
    /// </summary>
    private int Hold(BuffStat stat, int percent, string source, int ticks)
    {
        // A hold needs at least one tick, or TickBuffs would drop it on its first pass.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(ticks);
        // Identity is source plus stat, so the same source can hold one modifier per stat at once.
        // A re-application may flip a buff into a debuff.
        var held = modifiers.Find(mod => mod.Stat == stat && mod.Source == source);
        if (held == null)
        {
            modifiers.Add(new Modifier { Source = source, Stat = stat, Percent = percent, TicksLeft = ticks });
        }
        else
        {
            held.Percent = percent;
            held.TicksLeft = ticks;
        }

        // Recount runs on every hold so the new total and the effective spec take effect this
        // tick.
        Recount();
        return BuffTotal(stat);
    }

    /// <summary>
    /// Ticks every modifier's hold down, recounts the stats, and reports which stats' totals
    /// changed — so the engine can emit BUFF_NUDGE frames (PROTOCOL_DESIGN.md §7.8): a modifier dropping
    /// off moves its stat's total unless a duplicate holds. Empty when nothing lapsed (the common case).
    /// </summary>
    internal IReadOnlyList<BuffStat> TickBuffs()
    {
        // Fast path: no modifiers, no allocation.
        if (modifiers.Count == 0)
        {
            return Array.Empty<BuffStat>();
        }

        // Totals are captured before lapsing so only stats whose clamped total actually moved are
        // reported.
        var attackBefore = AttackBuff;
        var defenseBefore = DefenseBuff;
        var attackSpeedBefore = AttackSpeedBuff;

        foreach (var modifier in modifiers)
        {
            modifier.TicksLeft--;
        }

        var lapsed = false;
        // Removal runs backwards so RemoveAt doesn't shift the entries not yet checked.
        for (var i = modifiers.Count - 1; i >= 0; i--)
        {
            if (modifiers[i].TicksLeft <= 0)
            {
                modifiers.RemoveAt(i);
                lapsed = true;
            }
        }

        // If nothing lapsed the totals cannot have changed, so the recount is skipped.
        if (!lapsed)
        {
            return Array.Empty<BuffStat>();
        }

        Recount();
        var changed = new List<BuffStat>(3);
        if (AttackBuff != attackBefore)
        {
            changed.Add(BuffStat.Attack);
        }

        if (DefenseBuff != defenseBefore)
        {
            changed.Add(BuffStat.Defense);
        }

        if (AttackSpeedBuff != attackSpeedBefore)
        {
            changed.Add(BuffStat.AttackSpeed);
        }

        return changed;
    }

    /// <summary>The stat's live total (its clamped modifier sum) — the
    /// BUFF_NUDGE frame's <c>total</c> (PROTOCOL_DESIGN.md §7.8).</summary>
    public int BuffTotal(BuffStat stat) => stat switch
    {
        BuffStat.Attack => AttackBuff,
        BuffStat.Defense => DefenseBuff,
        BuffStat.AttackSpeed => AttackSpeedBuff,
        _ => throw new ArgumentOutOfRangeException(nameof(stat), stat, "Unhandled buff stat; add a case here."),
    };

    /// <summary>
    /// Clamped per-stat sums (-50..+100 for every stat), then the effective spec's
    /// rebuild with the burn attack-halving folded in last.
    /// </summary>
    private void Recount()
    {
        // Each stat is clamped separately; a lapse can leave the total unchanged when the raw sum
        // was beyond the clamp.
        AttackBuff = Bounded(BuffStat.Attack);
        DefenseBuff = Bounded(BuffStat.Defense);
        AttackSpeedBuff = Bounded(BuffStat.AttackSpeed);
        RebuildEffectiveSpec();
    }

    private void RebuildEffectiveSpec()
    {
        var burned = Status == StatusCondition.Burn;
        // With no buffs and no burn the base spec itself is reused, so there is no allocation.
        if (AttackBuff == 0 && DefenseBuff == 0 && AttackSpeedBuff == 0 && !burned)
        {
            EffectiveSpec = Spec;
            return;
        }

        // The burn halving applies after the buff. Example: attack 80 with +50 gives 120, then 60
        // when burned. Attack speed is left out here because the interval getters apply it.
        var baseAttack = Spec.Stats.Attack * (100 + AttackBuff) / 100;
        EffectiveSpec = Spec with
        {
            Stats = Spec.Stats with
            {
                Attack = burned ? baseAttack * SimConstants.BurnAttackPercent / 100 : baseAttack,
                Defense = Spec.Stats.Defense * (100 + DefenseBuff) / 100,
            },
        };
    }

    /// <summary>
    /// Heals the unit, clamped to its max; returns the HP actually restored.
    /// Healing a defeated unit restores nothing, because defeat is permanent for the battle.
    /// </summary>
    internal int Heal(int amount)
    {
        // A dead unit restores nothing; Revive is the path that sets HP on a defeated unit.
        ArgumentOutOfRangeException.ThrowIfNegative(amount);
        if (CurrentHp == 0)
        {
            return 0;
        }

        // Healing is capped at the missing HP, so the return value is what was restored, not what
        // was asked for.
        var restored = Math.Min(amount, Spec.Stats.MaxHp - CurrentHp);
        CurrentHp += restored;
        return restored;
    }

    /// <summary>
    /// Applies already-mitigated damage to the unit's health, floored at zero (COMBAT_RULES.md §11).
    /// </summary>
    internal void TakeDamage(int amount)
    {
        // Alive is not cleared here; ResolveDeath does that, so several hits in one tick all land
        // before removal.
        CurrentHp = Math.Max(0, CurrentHp - amount);
    }

    /// <summary>
    /// Marks the unit defeated once its HP reaches zero, so cleanup removes it from the board and from
    /// its team's placement list.
    /// </summary>
    internal void ResolveDeath()
    {
        // Alive only ever goes from true to false here; Revive changes HP but never sets Alive
        // back to true.
        if (CurrentHp == 0)
        {
            Alive = false;
        }
    }

    /// <summary>
    /// Sets the unit's HP to <paramref name="hp"/>, clamped to its max; the caller
    /// has checked that the unit may be revived.
    /// </summary>
    internal void Revive(int hp) => CurrentHp = Math.Min(hp, Spec.Stats.MaxHp);

    /// <summary>Whether this unit is the product of a transformation, so it can't transform again (COMBAT_RULES.md §2.2 e).</summary>
    public bool Transformed { get; private set; }

    /// <summary>Transmogrifies this unit into its configured form: its spec, health and moves become the new
    /// form's and its energy empties (COMBAT_RULES.md §2.2 e) — stats follow the new form,
    /// not the old. The move-rest bookkeeping resets too.</summary>
    internal void Transform()
    {
        // Calling this without a configured form throws; checking Transformed is left to the
        // caller.
        var into = Spec.TransformInto ?? throw new InvalidOperationException("Nothing to transform into.");
        Spec = into;
        Transformed = true;
        // The new form starts at its own full HP, not the old form's fraction of HP.
        CurrentHp = into.Stats.MaxHp;
        SpendEnergy();
        // A fresh array sized to the new move list drops any stale rests from the old moves; the
        // view is rebuilt so callers never see the old array.
        moveRests = new int[into.Moves?.Count ?? 0];
        moveRestsView = Array.AsReadOnly(moveRests);
        NextMove = 0;
        pendingIndex = -1;
        // Buffs and status carry across; only the base stats they scale change.
        RebuildEffectiveSpec();
    }

    internal bool Grown { get; private set; }

    internal void Grow(UnitSpec grown)
    {
        // The prior max is read before Spec is replaced, so HP keeps its fraction of max.
        var priorMaxHp = Spec.Stats.MaxHp;
        Spec = grown;
        Grown = true;
        // A form with a move list of another length gets fresh rests, as at Transform; a pending
        // cast or live channel of the old list goes with them.
        if (moveRests.Length != (grown.Moves?.Count ?? 0))
        {
            moveRests = new int[grown.Moves?.Count ?? 0];
            moveRestsView = Array.AsReadOnly(moveRests);
            NextMove = 0;
            pendingIndex = -1;
            Channel = null;
        }
        // The long avoids overflow in the product; the floor of 1 keeps a grown unit from dropping
        // to zero. Example: 30/100 HP growing to 150 max gives 45.
        CurrentHp = Math.Max(1, (int)((long)CurrentHp * grown.Stats.MaxHp / priorMaxHp));
        RebuildEffectiveSpec();
    }

    /// <summary>The charged energy meter (capped at EnergyMax; starts empty, or full for a unit that can
    /// transform) — the snapshot's cast-readiness basis (PROTOCOL_DESIGN.md §5.6 bar fraction).</summary>
    public int CurrentEnergy { get; private set; }

    /// <summary>Attacks this unit has landed since battle start.</summary>
    public int AttacksLanded { get; private set; }

    /// <summary>Casts this unit has committed (attacks and moves alike) this battle.</summary>
    public int CastsMade { get; private set; }

    /// <summary>Counts one more committed cast.</summary>
    internal void AdvanceCastCount() => CastsMade++;

    /// <summary>True once the meter is at its EnergyMax ceiling.</summary>
    public bool IsEnergyFull => CurrentEnergy >= Spec.Stats.EnergyMax;

    /// <summary>
    /// Per-slot reuse rests — index-aligned with <see cref="UnitSpec.Moves"/> (the wire's move_rests
    /// block, PROTOCOL_DESIGN.md §5.5). Zero means ready; after a cast the slot
    /// re-rests that move's own <see cref="IBehaviour.RestBars"/>.
    /// </summary>
    public IReadOnlyList<int> MoveRests => moveRestsView;

    /// <summary>
    /// How far short of a full meter the unit may still cast (PROTOCOL_DESIGN.md §9.3x):
    /// <see cref="UnitStats.EnergyMax"/> × <c>CastCutSixths</c>/6, the sixths clamped to 0..5, taken from the
    /// pending move, else from the next move off its rest in <see cref="NextMove"/> rotation order; 0 when
    /// there is none.
    /// </summary>
    public int CastCut
    {
        get
        {
            IBehaviour cutting = PendingMove;
            // A pending move wins; otherwise the probe follows PickMove's order so the threshold
            // matches the move it will pick.
            for (var probe = 0; cutting == null && probe < moveRests.Length; probe++)
            {
                var slot = (NextMove + probe) % moveRests.Length;
                if (moveRests[slot] == 0)
                {
                    cutting = Spec.Moves[slot];
                }
            }

            // Sixths are capped at 5, so a cast always needs at least 1/6 of the meter. Example:
            // EnergyMax 120 with 3 sixths allows a cast at 60.
            return cutting == null ? 0 : Spec.Stats.EnergyMax * Math.Clamp(cutting.CastCutSixths, 0, 5) / 6;
        }
    }

    private bool CanCast => CurrentEnergy >= Spec.Stats.EnergyMax - CastCut;

    /// <summary>Index of the configured move the next pick starts scanning from.</summary>
    public int NextMove { get; private set; }

    /// <summary>The chosen configured move mid-cast, or null while no cast is pending.</summary>
    public IBehaviour PendingMove => pendingIndex < 0 ? null : Spec.Moves[pendingIndex];

    /// <summary>
    /// The cast decision (COMBAT_RULES.md §2.2 step 2): the pending move while
    /// one is mid-cast (or awaiting Cast_Complete); else — energy gate satisfied — the first configured
    /// move off its reuse rest, scanning from <see cref="NextMove"/> and advancing the cursor past it;
    /// else null. When every move is resting, the charge is spent and every rest counts down one.
    /// </summary>
    internal IBehaviour PickMove()
    {
        // A mid-cast move is always returned again, with no energy check, until SpendMove clears
        // it.
        if (pendingIndex >= 0)
        {
            return PendingMove;
        }

        // The energy gate comes before the scan, so an under-charged unit neither picks a move nor
        // counts its rests down.
        if (!CanCast || moveRests.Length == 0)
        {
            return null;
        }

        for (var probe = 0; probe < moveRests.Length; probe++)
        {
            var slot = (NextMove + probe) % moveRests.Length;
            if (moveRests[slot] == 0)
            {
                pendingIndex = slot;
                // The cursor moves past the chosen slot, so ready moves take turns instead of slot
                // 0 always winning.
                NextMove = (slot + 1) % moveRests.Length;
                return PendingMove;
            }
        }

        // All moves resting: spend the charge on an idle rest tick (COMBAT_RULES.md §2.2).
        SpendEnergy();
        // Without this countdown a unit whose moves are all resting could never leave that state,
        // since rests only fall when energy is spent.
        CountDownRests();
        return null;
    }

    /// <summary>
    /// Spends the pending move (PROTOCOL_DESIGN.md §9.3x): empties the
    /// meter, counts one rest down from every configured move, then sets the cast slot's rest to the move's
    /// own <see cref="IBehaviour.RestBars"/> and clears the pending cast.
    /// </summary>
    internal void SpendMove()
    {
        // The countdown runs before the cast slot's rest is set, so the move just cast keeps its
        // full RestBars.
        SpendEnergy();
        CountDownRests();
        // Valid only while a move is pending; called with none pending it indexes -1 and throws.
        moveRests[pendingIndex] = PendingMove.RestBars;
        pendingIndex = -1;
    }

    private void CountDownRests()
    {
        for (var index = 0; index < moveRests.Length; index++)
        {
            if (moveRests[index] > 0)
            {
                moveRests[index]--;
            }
        }
    }

    /// <summary>Sets one slot's raw reuse rest (PROTOCOL_DESIGN.md §9.10x).</summary>
    internal void SetMoveRest(int index, int bars) => moveRests[index] = bars;

    /// <summary>
    /// Counts a landed attack and applies the attack energy gain to this (attacking) unit, capped at its
    /// energy maximum (COMBAT_RULES.md §2.3).
    /// </summary>
    internal void GainEnergyFromAttack()
    {
        AttacksLanded++;
        AddEnergy(Spec.Stats.EnergyPerAttack);
    }

    /// <summary>Defers <paramref name="damage"/> HP taken this tick into the unit's per-tick energy bank
    /// (COMBAT_RULES.md §2.3 — the bar fills "as each bites into its health"); a zero or negative
    /// amount banks nothing.</summary>
    internal void GainEnergyFromDamage(int damage)
    {
        // Zero or negative damage banks nothing, so healing or fully shielded hits can't lower the
        // bank.
        if (damage <= 0)
        {
            return;
        }

        pendingDamage += damage;
    }

    /// <summary>Registers one blow this tick for the per-tick bank — each blow earns at least one energy
    /// (PROTOCOL_DESIGN.md §9.4x), also for signals that add no damage.</summary>
    internal void RegisterBlow() => pendingBlows++;

    /// <summary>
    /// Converts the tick's banked HP damage into energy (PROTOCOL_DESIGN.md §9.4x) once its damage pass has
    /// finished: a full bar per max HP of damage plus the carried remainder (the same per-HP rate either
    /// way — splitting damage nets nothing, COMBAT_RULES.md §2.3), floored at one per blow this tick.
    /// </summary>
    internal void AccrueDamageEnergy()
    {
        if (pendingDamage == 0 && pendingBlows == 0)
        {
            return;
        }

        // Example: 25 damage, EnergyMax 100, MaxHp 60, remainder 0 gives 2500 -> 41 energy with
        // remainder 40, which is carried to the next tick.
        var perBar = pendingDamage * Spec.Stats.EnergyMax + energyRemainder;
        // Each blow earns at least one point, so many small hits in one tick still add at least
        // one each.
        AddEnergy(Math.Max(perBar / Spec.Stats.MaxHp, pendingBlows));
        energyRemainder = perBar % Spec.Stats.MaxHp;
        pendingDamage = 0;
        pendingBlows = 0;
    }

    /// <summary>
    /// Empties the meter and drops any carried damage fraction (COMBAT_RULES.md §2.2). Every completed
    /// cast resets both: energy earned against the old maximum must not carry.
    /// </summary>
    internal void SpendEnergy()
    {
        CurrentEnergy = 0;
        // The remainder is dropped as well, so a fraction earned before a cast never carries into
        // the next meter.
        energyRemainder = 0;
    }

    /// <summary>Adds <paramref name="amount"/> to the meter, capped at the maximum — a no-op while immune
    /// (COMBAT_RULES.md §14.6).</summary>
    private void AddEnergy(int amount)
    {
        // While immune, attack and damage gain are both lost; the per-tick bank is still cleared
        // by the caller's AccrueDamageEnergy.
        if (ImmuneTicks > 0)
        {
            return;
        }

        CurrentEnergy = Math.Min(Spec.Stats.EnergyMax, CurrentEnergy + amount);
    }

    /// <summary>Sum of the live modifiers of a stat, clamped to -50..+100.</summary>
    private int Bounded(BuffStat stat)
    {
        var total = 0;
        foreach (var modifier in modifiers)
        {
            if (modifier.Stat == stat)
            {
                total += modifier.Percent;
            }
        }

        // The sum is clamped, not each modifier, so a large buff can cancel a debuff before the
        // floor or cap applies.
        return Math.Clamp(total, -SimConstants.MaxDebuffPercent, SimConstants.MaxBuffPercent);
    }

    /// <summary>One live hold on a stat: the source and stat are its identity,
    /// so a second application from the same source refreshes it; Percent is signed (negative for a
    /// debuff) and TicksLeft counts the hold's remaining lifetime down to the tick it lapses.</summary>
    private sealed class Modifier
    {
        public required string Source { get; init; }

        public required BuffStat Stat { get; init; }

        public int Percent { get; set; }

        public int TicksLeft { get; set; }
    }
}
