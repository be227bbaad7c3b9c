/*
 * Turns a battle's event stream into text, one line per event, each starting with the tick and a
 * keyword followed by space-separated key=value fields. Serialize walks the list in order and
 * appends each line from Format, which chooses a template by the event's runtime type and throws
 * for any type it does not list. Tile positions inside those lines go through the private Hex
 * overload, which converts to offset coordinates via BoardGeometry. The interpolated strings are
 * all built with InvariantCulture, so the current culture does not change those values.
 */
using System;
using System.Globalization;
using System.Text;
using MonsterChess.Sim.Core;

namespace MonsterChess.Sim.Battle;

/// <summary>
/// Renders a battle's events as a deterministic, human-readable transcript. Two runs with the same
/// inputs produce byte-identical text, so the transcript is the project's determinism certificate:
/// a regression shows up as a one-line text diff instead of being silent. Tile positions render in
/// offset row/col coordinates.
/// </summary>
public static class BattleLog
{
    /// <summary>Serializes a whole event stream, one line per event, trailing newline per line.</summary>
    public static string Serialize(System.Collections.Generic.IReadOnlyList<BattleEvent> events)
    {
        // Starts with default capacity and grows as lines are appended; the whole transcript is
        // held in memory before it is returned.
        StringBuilder builder = new();
        // The index loop keeps the stream's order, so the transcript's line order matches event
        // order exactly. An empty list skips the loop and yields an empty string.
        for (int index = 0; index < events.Count; index++)
        {
            // Format throws for an unlisted event type, so one such event aborts the whole call
            // and no partial transcript is returned.
            builder.Append(Format(events[index]));
            // A fixed '\n' rather than Environment.NewLine keeps the bytes the same on every OS.
            // The last line is terminated too, so two events give "0001 ...\n0003 ...\n" and N
            // events give exactly N newline characters.
            builder.Append('\n');
        }

        // The builder is not reused, so each call returns an independent string.
        return builder.ToString();
    }

    /// <summary>One stable line per event. Exhaustive on purpose: a new event type without a line
    /// here fails loudly instead of writing an unstable transcript.</summary>
    public static string Format(BattleEvent battleEvent)
    {
        // D4 pads to at least four digits without truncating: tick 7 becomes "0007" and tick 12345
        // stays "12345". Text order of ticks therefore matches numeric order only below 10000. A
        // null event fails here with NullReferenceException, before the switch is reached.
        string tick = battleEvent.Tick.ToString("D4", CultureInfo.InvariantCulture);
        // Arms are tried top to bottom, and the first matching type wins. Each keyword and its key
        // order are part of the transcript text, so changing one alters every transcript that
        // contains that event. In the empower arm, a null Type prints "any". The catastrophe arm
        // has no fields and prints only the tick and keyword. The discard arm throws
        // ArgumentOutOfRangeException carrying the event, which makes a missing arm fail loudly.
        return battleEvent switch
        {
            UnitSpawned spawned =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} spawn unit={spawned.UnitId} team={spawned.Team} species={spawned.SpeciesId} at={Format(spawned.At)} hp={spawned.MaxHp} energy={spawned.EnergyMax}"),
            UnitMoved moved =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} move unit={moved.UnitId} from={Format(moved.From)} to={Format(moved.To)}"),
            UnitAttacked attacked =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} attack attacker={attacked.AttackerId} target={attacked.TargetId} move={attacked.MoveName}"),
            DamageDealt damage =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} damage target={damage.TargetId} amount={damage.Amount} eff16={damage.EffectivenessSixteenths} hp={damage.RemainingHp}"),
            UnitDied died =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} died unit={died.UnitId}"),
            PotionUsed potion =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} potion unit={potion.UnitId} at={Format(potion.At)} amount={potion.Amount} hp={potion.RemainingHp}"),
            BattleEnded ended =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} end winner={ended.Winner}"),
            SpellCast cast =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} cast unit={cast.CasterId} spell={cast.SpellId}"),
            SpellTargets targets =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} targets unit={targets.CasterId} units={string.Join(',', targets.UnitIds)}"),
            UnitTransformed transformed =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} transform unit={transformed.UnitId} species={transformed.SpeciesId} hp={transformed.MaxHp} energy={transformed.EnergyMax}"),
            UnitGrew grew =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} grow unit={grew.UnitId} maxhp={grew.MaxHp} hp={grew.Hp}"),
            ProjectileLaunched launched =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} launch unit={launched.CasterId} spell={launched.SpellId} from={Format(launched.From)} dir={launched.Direction} steps={launched.Steps}"),
            ProjectileStruck struck =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} struck unit={struck.CasterId} spell={struck.SpellId}"),
            TriggerFired trigger =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} trigger unit={trigger.UnitId} id={trigger.EffectId}"),
            EnergyChanged energy =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} energy unit={energy.UnitId} value={energy.Energy}"),
            CastCutChanged cast =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} cast-cut unit={cast.UnitId} value={cast.Cut}"),
            UnitStunned stunned =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} stun unit={stunned.UnitId} ticks={stunned.Ticks}"),
            StunEnded stun =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} stun-end unit={stun.UnitId}"),
            UnitImmune immune =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} immune unit={immune.UnitId} ticks={immune.Ticks}"),
            ImmunityEnded end =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} immune-end unit={end.UnitId}"),
            DotApplied dot =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} dot unit={dot.UnitId} type={dot.Type} pulses={dot.Pulses}"),
            DotPulsed pulse =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} dot-pulse unit={pulse.UnitId}"),
            DotEnded end =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} dot-end unit={end.UnitId}"),
            ShieldChanged shield =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} shield unit={shield.UnitId} points={shield.Points}"),
            UnitHealed healed =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} heal unit={healed.UnitId} amount={healed.Amount} hp={healed.RemainingHp}"),
            UnitBuffed buffed =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} buff unit={buffed.UnitId} stat={buffed.Stat} total={buffed.TotalPercent}"),
            StatusApplied applied =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} status unit={applied.UnitId} cond={applied.Condition} ticks={applied.Ticks}"),
            StatusResisted resisted =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} status-resist unit={resisted.UnitId} cond={resisted.Condition}"),
            StatusEnded ended =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} status-end unit={ended.UnitId} cond={ended.Condition}"),
            StatusHurt hurt =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} status-hurt unit={hurt.UnitId} cond={hurt.Condition}"),
            TurnSkipped skipped =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} skip unit={skipped.UnitId}"),
            UnitBlinded blinded =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} blind unit={blinded.UnitId} chance={blinded.Chance}"),
            SpellMissed missed =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} miss unit={missed.CasterId} target={missed.TargetId} spell={missed.SpellId}"),
            BlindEnded ended =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} blind-end unit={ended.UnitId}"),
            UnitEmpowered empowered =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} empower unit={empowered.UnitId} percent={empowered.Percent} type={(empowered.Type is { } element ? element.ToString() : "any")}"),
            EmpowerEnded ended =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} empower-end unit={ended.UnitId}"),
            StatusCleared cleared =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} cleanse unit={cleared.UnitId}"),
            WeatherPulsed pulsed =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} weather-pulse unit={pulsed.UnitId}"),
            MewtwoStrike strike =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} mewtwo target={strike.TargetId} type={strike.Type} power={strike.Power}"),
            SpellCharging charging =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} charge unit={charging.CasterId} spell={charging.SpellId} ticks={charging.Ticks}"),
            SpellRepeated repeated =>
                string.Create(CultureInfo.InvariantCulture,
                    $"{tick} repeat unit={repeated.CasterId} spell={repeated.SpellId} hit={repeated.Hit}"),
            MewtwoCatastrophe =>
                string.Create(CultureInfo.InvariantCulture, $"{tick} mewtwo-catastrophe"),
            _ => throw new ArgumentOutOfRangeException(
                nameof(battleEvent),
                battleEvent,
                "Unhandled event type; add a case here."),
        };
    }

    /// <summary>
    /// This overload is chosen at compile time when an argument's static type is Hex, so event arms
    /// can pass positions such as At, From and To straight into the interpolation. ToOffset returns
    /// column first, but the text prints row first: a result of (col 3, row 5) renders as "5,3".
    /// </summary>
    private static string Format(Hex hex)
    {
        (int col, int row) = BoardGeometry.ToOffset(hex);
        // The comma cannot be confused with field boundaries because the event line separates its
        // fields with spaces. A position therefore reads as one token, such as "at=5,3".
        return string.Create(CultureInfo.InvariantCulture, $"{row},{col}");
    }
}
