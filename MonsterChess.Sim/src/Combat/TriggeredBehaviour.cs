using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// A count-gated condition: <c>Every</c> landed hits or completed casts, whichever
/// <c>On</c> says. Together with <see cref="TriggeredBehaviour"/> this
/// is the "on_event" of GDD §7: every <c>Every</c>-th triggering event the effect fires,
/// events 1 to <c>Every - 1</c> do nothing.
/// </summary>
public sealed record TriggerSpec
{
    public TriggerSpec(TriggerOn on, int every)
    {
        // Zero would divide by zero in FiresFor and a negative interval would match every negative
        // multiple, so both are refused here.
        if (every < 1) throw new ArgumentOutOfRangeException(nameof(every),
            every, "A trigger interval must be at least 1.");
        On = on;
        Every = every;
    }

    public TriggerOn On { get; }

    public int Every { get; }

    /// <summary>
    /// Does the wielder's count sit on a positive multiple of <c>Every</c> right now?
    /// Throws for an <c>On</c> this switch hasn't learnt yet.
    /// </summary>
    public bool FiresFor(Unit unit) => On switch
    {
        TriggerOn.AttacksLanded => unit.AttacksLanded is var count && count > 0 && count % Every == 0,
        TriggerOn.CastsMade => unit.CastsMade is var count && count > 0 && count % Every == 0,
        _ => throw new ArgumentOutOfRangeException(nameof(On), On, "Unhandled trigger kind; add a case here."),
    };
}

/// <summary>
/// Fires <see cref="Effect"/> only when <see cref="Trigger"/>'s count lands on <c>Every</c>.
/// </summary>
public sealed record TriggeredBehaviour(TriggerSpec Trigger, IBehaviour Effect);
