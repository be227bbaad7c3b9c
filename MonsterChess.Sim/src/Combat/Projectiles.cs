/*
 * Keeps projectiles in flight and moves them on a fixed beat. Launch works out a path of hex steps
 * from the caster toward the target and records a flight. Advance, called per tick, strikes a
 * flight's next step whenever the ticks since launch reach a whole multiple of WalkStepTicks, then
 * drops flights whose last step has passed. Strikes go to the spell's Strike with a fresh
 * SpellContext carrying the launch's damage percent.
 */
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// Something a cast flung at a foe, sailing along a hex line: one step every six ticks until
/// it runs its path out, striking every foe it meets on the way once.
/// </summary>
internal sealed class Projectiles
{
    private readonly List<Flight> flights = new();

    /// <summary>
    /// The launch event is logged even when the path has no steps; only a path with at least one
    /// step becomes a flight.
    /// </summary>
    public void Launch(Unit caster, IBehaviour spell, Unit target, int tick, List<BattleEvent> events,
        int damagePercent = 100)
    {
        // When no straight direction to the target exists, the nearest direction is used instead.
        var direction = WalkPath.DirectionTo(caster.Position, target.Position)
            ?? WalkPath.Nearest(caster.Position, target.Position);
        var steps = WalkPath.Steps(caster.Position, direction);
        events.Add(new ProjectileLaunched(tick, caster.Id, spell.Id, caster.Position, direction, steps.Count));
        if (steps.Count > 0)
        {
            flights.Add(new Flight(caster, spell, tick, steps, damagePercent));
        }
    }

    public void Advance(IReadOnlyList<Unit> units, int tick, List<BattleEvent> events, DeterministicRandom rng)
    {
        for (var i = 0; i < flights.Count; i++)
        {
            var flight = flights[i];
            // Example: when elapsed is three times WalkStepTicks, step is 3 and the hexes in
            // Steps[2] are struck; the launch tick and ticks between multiples strike nothing.
            var elapsed = tick - flight.LaunchTick;
            if (elapsed <= 0 || elapsed % SimConstants.WalkStepTicks != 0)
            {
                continue;
            }

            var step = elapsed / SimConstants.WalkStepTicks;
            Strike(flight, flight.Steps[step - 1], units, tick, events, rng);
        }

        // Removal runs after the strikes, so the last step still strikes on the tick the flight
        // ends: a three-step flight is dropped once elapsed reaches three times WalkStepTicks.
        flights.RemoveAll(flight => tick - flight.LaunchTick >= flight.Steps.Count * SimConstants.WalkStepTicks);
    }

    private static void Strike(Flight flight, IReadOnlyList<Hex> hexes, IReadOnlyList<Unit> units, int tick,
        List<BattleEvent> events, DeterministicRandom rng)
    {
        var struck = new List<Unit>();
        for (var i = 0; i < units.Count; i++)
        {
            var unit = units[i];
            // Only living foes of the caster on this step's hexes that this flight has not yet
            // struck are taken, in the order of units.
            if (unit.Alive && unit.Team != flight.Caster.Team && OnStep(hexes, unit.Position)
                && !flight.Hit.Contains(unit.Id))
            {
                struck.Add(unit);
                flight.Hit.Add(unit.Id);
            }
        }

        // A step that reaches no new foe logs no event.
        if (struck.Count == 0)
        {
            return;
        }

        events.Add(new ProjectileStruck(tick, flight.Caster.Id, flight.Spell.Id));
        // The first foe struck stands as the context's target, while the spell gets the whole
        // list.
        var context = new SpellContext(flight.Caster, units, tick, events, struck[0], rng, flight.DamagePercent);
        flight.Spell.Strike(context, struck);
    }

    private static bool OnStep(IReadOnlyList<Hex> hexes, Hex position)
    {
        for (var i = 0; i < hexes.Count; i++)
        {
            if (hexes[i] == position)
            {
                return true;
            }
        }

        return false;
    }

    private sealed class Flight
    {
        public Flight(Unit caster, IBehaviour spell, int launchTick, IReadOnlyList<IReadOnlyList<Hex>> steps,
            int damagePercent)
        {
            Caster = caster;
            Spell = spell;
            LaunchTick = launchTick;
            Steps = steps;
            DamagePercent = damagePercent;
        }

        public Unit Caster { get; }
        public IBehaviour Spell { get; }
        public int LaunchTick { get; }

        /// <summary>The percent the launching cast dealt at, an empower's boost included.</summary>
        public int DamagePercent { get; }

        /// <summary>The hexes covered at each step of the flight.</summary>
        public IReadOnlyList<IReadOnlyList<Hex>> Steps { get; }

        /// <summary>
        /// The ids of units this flight has struck, so a foe met on several steps is struck only
        /// once.
        /// </summary>
        public List<int> Hit { get; } = new();
    }
}
