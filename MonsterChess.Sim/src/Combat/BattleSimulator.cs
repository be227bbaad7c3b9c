using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// Runs a battle to completion tick by tick.  Each tick runs the start-of-tick
/// effects, the projectiles and the unit actions, then the energy reports.
/// Sudden Death strikes and the board collapse follow, then deaths and
/// potions, reinforcements and growth, and finally the win check.
/// Equal seeds give identical results.
/// </summary>
public static partial class BattleSimulator
{
    private const int SuddenDeathCastIntervalTicks = 60;

    private const int MewtwoOffense = 100;

    private const int RepresentativeMovePower = 130;

    /// <summary>
    /// Each successive Mewtwo cast hits 15% harder.
    /// </summary>
    private const int SuddenDeathGrowthNumerator = 115;
    private const int SuddenDeathGrowthDenominator = 100;
    private static readonly ElementType[] SuddenDeathTypes =
        { ElementType.Water, ElementType.Electric, ElementType.Fire, ElementType.Grass };
    private static readonly int[] SummonRows = { 5, 6, 4, 7 };
    private static readonly int[] SummonColumns = { 6, 5, 4, 3, 2, 1, 0 };

    public static BattleResult Run(BattleSetup setup)
    {
        List<BattleEvent> events = new();
        DeterministicRandom rng = new(setup.Seed);
        List<Unit> units = SpawnUnits(setup, events);
        Projectiles projectiles = new();
        bool[] occupancy = new bool[BoardGeometry.HexCount];
        // These arrays are indexed by unit Id. This works because every Id is the unit's index in
        // the list, for spawned and summoned units alike.
        int[] reportedEnergy = new int[units.Count];
        int[] reportedCut = new int[units.Count];
        int[] potionCooldownUntil = new int[units.Count];
        for (int i = 0; i < units.Count; i++)
        {
            reportedEnergy[i] = units[i].CurrentEnergy;
            reportedCut[i] = units[i].CastCut;
        }
        UnitSpec? reinforcement = setup.TeamBReinforcement;
        List<Hex> playerPotions = new(setup.TeamAPotions ?? Array.Empty<Hex>());
        TeamBGrowth? growth = setup.TeamBGrowth;
        int nextGrowth = 0;
        // Growth thresholds are measured against team B's starting max HP only. A later
        // reinforcement is not counted.
        long startingHp = 0;
        foreach (UnitPlacement placement in setup.TeamB)
        {
            startingHp += placement.Spec.Stats.MaxHp;
        }
        int battleTick = 0;
        int? previousMewtwoPower = null;
        // The first Sudden Death strike lands at tick 2700 and the board collapse begins at tick
        // 3600. After that they repeat every 60 and every 30 ticks.
        int nextMewtwo = SimConstants.MaxTicks;
        int nextCollapse = 3600;
        while (true)
        {
            battleTick++;
            // The grid is rebuilt every tick because deaths, revives and summons since the last
            // tick change which squares are held.
            RefreshOccupancy(units, occupancy);
            BeginTick(units, battleTick, events);
            projectiles.Advance(units, battleTick, events, rng);
            // Units act in list order. An earlier unit's hit or move is already in place when
            // later units act in the same tick.
            for (int i = 0; i < units.Count; i++)
            {
                Unit unit = units[i];
                if (!unit.Alive)
                {
                    continue;
                }
                Act(unit, units, occupancy, projectiles, battleTick, events, rng);
            }
            ReportEnergy(units, reportedEnergy, reportedCut, battleTick, events);
            if (battleTick >= nextMewtwo)
            {
                // The first strike seeds its power from team B's living Special Attack, and every
                // later strike grows from the previous power. For example, an average of 80 gives
                // 80 * 130 / 100 = 104, then 119, then 136.
                int power = previousMewtwoPower == null
                    ? SeedMewtwoPower(units)
                    : GrowMewtwoPower(previousMewtwoPower.Value);
                previousMewtwoPower = power;
                StrikeMewtwo(units, power, battleTick, events, rng, setup.Weather);
                nextMewtwo = battleTick + SuddenDeathCastIntervalTicks;
            }

            if (battleTick >= nextCollapse)
            {
                CollapseBoards(units, battleTick, events);
                nextCollapse = battleTick + 30;
            }
            // Deaths resolve before the summon, growth and win checks, so those see the survivors
            // of this tick.
            ResolveDeaths(units, playerPotions, potionCooldownUntil, battleTick, events);
            // The reinforcement comes at most once. Once it is placed, it is cleared.
            if (reinforcement is not null && TrySummon(units, reinforcement, battleTick, events, setup.Weather))
            {
                reinforcement = null;
                // The summon appended a unit, so the per-unit bookkeeping is
                // sized to match.
                Array.Resize(ref reportedEnergy, units.Count);
                Array.Resize(ref reportedCut, units.Count);
                Array.Resize(ref potionCooldownUntil, units.Count);
            }
            if (growth is not null && nextGrowth < growth.AtPercents.Count)
            {
                nextGrowth = TryGrow(units, setup.TeamA.Count, setup.TeamB.Count, growth, nextGrowth, startingHp, battleTick, events);
            }
            Team? winner = DecideWinner(units);
            if (winner.HasValue)
            {
                events.Add(new BattleEnded(battleTick, winner.Value));
                return new BattleResult(winner.Value, battleTick, SurvivorIds(units), events);
            }
        }
    }

    /// <summary>
    /// The average Special Attack of team B's living units, scaled by the
    /// representative move power.  It is never below 1.
    /// </summary>
    private static int SeedMewtwoPower(List<Unit> units)
    {
        long specialAttackSum = 0;
        int survivors = 0;
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].Team == Team.B && units[i].Alive)
            {
                specialAttackSum += units[i].Spec.Stats.SpecialAttack;
                survivors++;
            }
        }
        // Integer division truncates the average. With no living team B unit the average is 0, and
        // the Math.Max below lifts the power to 1.
        int averageSpecialAttack = survivors == 0 ? 0 : (int)(specialAttackSum / survivors);
        return Math.Max(1, averageSpecialAttack * RepresentativeMovePower / 100);
    }

    /// <summary>
    /// Grows the power by 15%, and by at least one, so every cast hits harder
    /// than the one before.
    /// </summary>
    private static int GrowMewtwoPower(int power) =>
        Math.Max(power + 1, power * SuddenDeathGrowthNumerator / SuddenDeathGrowthDenominator);

    private static void StrikeMewtwo(List<Unit> units, int power, int tick,
        List<BattleEvent> events, DeterministicRandom rng, Weather weather)
    {
        List<Unit> living = new(units.Count);
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].Alive)
            {
                living.Add(units[i]);
            }
        }

        // The target is drawn before the element type. Swapping these two draws changes every
        // later roll for a given seed.
        Unit target = living[rng.NextInt(living.Count)];
        ElementType type = SuddenDeathTypes[rng.NextInt(SuddenDeathTypes.Length)];
        MoveSpec move = new(
            "Mewtwo Strike",
            type,
            power,
            MoveCategory.Special);
        UnitSpec attacker = new(
            "mewtwo",
            ElementType.Normal,
            null,
            new UnitStats(1, 0, 0, MewtwoOffense, 0, 0, 0, 0, 0, 0),
            move);
        DamageResult damage = DamageCalculator.Compute(
            attacker, target.EffectiveSpec, move, DamageCalculator.RollFor(rng), weather);
        events.Add(new MewtwoStrike(tick, target.Id, type, power));
        Hits.Land(target, damage.Amount, damage.EffectivenessSixteenths, tick, events, null, true, true);
    }

    private static void CollapseBoards(List<Unit> units, int tick, List<BattleEvent> events)
    {
        events.Add(new MewtwoCatastrophe(tick));
        for (int i = 0; i < units.Count; i++)
        {
            Unit unit = units[i];
            if (!unit.Alive)
            {
                continue;
            }
            // The collapse deals a tenth of max HP and at least 1. MaxHp 45 takes 4, and MaxHp 5
            // takes 1. The amount dealt is capped at the HP the unit had.
            int damage = Math.Max(1, unit.Spec.Stats.MaxHp * SimConstants.SuddenDeathCollapsePercent / 100);
            int before = unit.CurrentHp;
            unit.TakeDamage(damage);
            int dealt = Math.Min(damage, before);
            events.Add(new DamageDealt(tick, unit.Id, damage, 16, unit.CurrentHp, -1, true, dealt));
        }
    }

    private static List<Unit> SpawnUnits(BattleSetup setup, List<BattleEvent> events)
    {
        // Each team needs at least one unit. Without one, a win would be decided on the first
        // tick.
        if (setup.TeamA.Count == 0 || setup.TeamB.Count == 0)
        {
            throw new ArgumentException("Both teams must field at least one unit.", nameof(setup));
        }
        List<Unit> units = new(setup.TeamA.Count + setup.TeamB.Count);
        bool[] taken = new bool[BoardGeometry.HexCount];
        Place(setup.TeamA, Team.A, units, taken, setup);
        Place(setup.TeamB, Team.B, units, taken, setup);
        foreach (Unit unit in units)
        {
            events.Add(new UnitSpawned(0, unit.Id, unit.Team, unit.Spec.SpeciesId, unit.Position,
                unit.Spec.Stats.MaxHp, unit.Spec.Stats.EnergyMax));
            // Only nonzero starting energy and cast cut are logged. The reported arrays start from
            // the same values, so the first change is logged once.
            if (unit.CurrentEnergy > 0)
            {
                events.Add(new EnergyChanged(0, unit.Id, unit.CurrentEnergy));
            }
            if (unit.CastCut > 0)
            {
                events.Add(new CastCutChanged(0, unit.Id, unit.CastCut));
            }
        }
        return units;
    }

    /// <summary>
    /// Brings team B's reinforcement onto its own half once a single team B
    /// unit stands against a living player team.  Rows are tried front to
    /// back and columns right to left; false when no square is free.
    /// </summary>
    private static bool TrySummon(List<Unit> units, UnitSpec spec, int tick, List<BattleEvent> events, Weather weather)
    {
        int players = 0;
        int bosses = 0;
        bool[] taken = new bool[BoardGeometry.HexCount];
        foreach (Unit unit in units)
        {
            if (!unit.Alive)
            {
                continue;
            }
            taken[BoardGeometry.IndexOf(unit.Position)] = true;
            if (unit.Team == Team.A)
            {
                players++;
            }
            else
            {
                bosses++;
            }
        }
        // The summon fires only when exactly one team B unit stands and at least one player unit
        // lives.
        if (players == 0 || bosses != 1)
        {
            return false;
        }
        foreach (int row in SummonRows)
        {
            foreach (int column in SummonColumns)
            {
                Hex spot = BoardGeometry.FromOffset(column, row);
                if (taken[BoardGeometry.IndexOf(spot)])
                {
                    continue;
                }
                // Taking units.Count as the Id keeps Id equal to list index.
                Unit summoned = new(units.Count, Team.B, spec, spot) { Weather = weather };
                units.Add(summoned);
                events.Add(new UnitSpawned(tick, summoned.Id, Team.B, spec.SpeciesId,
                    spot, spec.Stats.MaxHp, spec.Stats.EnergyMax));
                return true;
            }
        }
        return false;
    }

    private static void Place(IReadOnlyList<UnitPlacement> placements, Team team, List<Unit> units, bool[] taken, BattleSetup setup)
    {
        for (int i = 0; i < placements.Count; i++)
        {
            UnitPlacement placement = placements[i];
            // A unit with MaxHp below 1 is rejected up front.
            if (placement.Spec.Stats.MaxHp < 1)
            {
                throw new ArgumentException(
                    $"Species '{placement.Spec.SpeciesId}' has MaxHp {placement.Spec.Stats.MaxHp}; a unit needs at least 1.");
            }
            Hex hex = BoardGeometry.FromOffset(placement.Column, placement.Row);
            if (!BoardGeometry.IsInside(hex))
            {
                throw new ArgumentException($"Placement ({placement.Column},{placement.Row}) is off the board.");
            }
            int index = BoardGeometry.IndexOf(hex);
            // Both teams share the taken grid, so a team A unit and a team B unit also cannot
            // share a square.
            if (taken[index])
            {
                throw new ArgumentException($"Two units placed on ({placement.Column},{placement.Row}).");
            }
            taken[index] = true;
            units.Add(new Unit(units.Count, team, placement.Spec, hex) { Weather = setup.Weather });
        }
    }

    /// <summary>
    /// Grows team B as its remaining HP falls to each threshold percent of its
    /// starting HP.  At every threshold crossed, the healthiest living team B
    /// unit that has a growth form and has not grown yet takes it.  Returns
    /// the index of the next threshold.
    /// </summary>
    private static int TryGrow(List<Unit> units, int teamACount, int teamBCount, TeamBGrowth growth, int next, long startingHp, int tick, List<BattleEvent> events)
    {
        long remainingHp = 0;
        bool playersAlive = false;
        foreach (Unit unit in units)
        {
            if (!unit.Alive)
            {
                continue;
            }
            if (unit.Team == Team.B)
            {
                remainingHp += unit.CurrentHp;
            }
            else
            {
                playersAlive = true;
            }
        }
        // Nothing grows while a team is wiped out. The threshold index is left unchanged, so the
        // threshold is checked again on a later tick.
        if (!playersAlive || remainingHp == 0)
        {
            return next;
        }
        // A threshold is crossed when remaining * 100 <= starting * percent. For example, with
        // 1000 starting HP and a 50% threshold, 500 remaining crosses it. The product is taken in
        // long. Several thresholds can be crossed in one tick, and each one picks its own grower.
        while (next < growth.AtPercents.Count && remainingHp * 100 <= startingHp * growth.AtPercents[next])
        {
            next++;
            Unit? grower = null;
            foreach (Unit unit in units)
            {
                // Team A is placed first, so team B's Ids start at teamACount and the slot maps
                // each unit to its growth form. A summoned unit comes after team B and has no
                // slot, so it is skipped.
                int slot = unit.Id - teamACount;
                if (unit.Alive && unit.Team == Team.B && !unit.Grown && slot < teamBCount && slot < growth.Grown.Count &&
                    growth.Grown[slot] is not null && (grower is null || unit.CurrentHp > grower.CurrentHp))
                {
                    grower = unit;
                }
            }
            if (grower is not null)
            {
                grower.Grow(growth.Grown[grower.Id - teamACount]);
                events.Add(new UnitGrew(tick, grower.Id, grower.Spec.Stats.MaxHp, grower.CurrentHp));
            }
        }
        return next;
    }

    // --- the tick ------------------------------------------------------------

    /// <summary>
    /// The tick's first stage for every living unit.  Cooldowns count down and
    /// energy from damage accrues.  Stun, immunity and buffs then tick.  Damage
    /// over time (with its drain), status damage and the weather chip land last.
    /// </summary>
    private static void BeginTick(List<Unit> units, int tick, List<BattleEvent> events)
    {
        for (int i = 0; i < units.Count; i++)
        {
            Unit unit = units[i];
            if (!unit.Alive)
            {
                continue;
            }
            if (unit.AttackCooldown > 0)
            {
                unit.AttackCooldown--;
            }
            if (unit.MoveCooldown > 0)
            {
                unit.MoveCooldown--;
            }
            unit.AccrueDamageEnergy();
            if (unit.TickStun())
            {
                events.Add(new StunEnded(tick, unit.Id));
                // The cooldowns start afresh as the action gate opens.
                unit.AttackCooldown = unit.EffectiveAttackInterval;
                unit.MoveCooldown = unit.EffectiveMoveInterval;
            }
            if (unit.TickImmunity())
            {
                events.Add(new ImmunityEnded(tick, unit.Id));
            }
            foreach (BuffStat buff in unit.TickBuffs())
            {
                events.Add(new UnitBuffed(tick, unit.Id, buff, unit.BuffTotal(buff)));
            }
            if (unit.TickDot())
            {
                events.Add(new DotPulsed(tick, unit.Id));
                int dealt = Hits.Land(unit, unit.DotDamage,
                    unit.DotEffectiveness, tick, events, unit.DotSource, unit.DotSpecial);
                int drained = unit.Drain(dealt);
                if (drained > 0)
                {
                    events.Add(new UnitHealed(tick, unit.DotDrainer!.Id, drained, unit.DotDrainer.CurrentHp));
                }
                if (!unit.HasDot)
                {
                    events.Add(new DotEnded(tick, unit.Id));
                }
            }
            (StatusCondition pulse, int chip, bool ended) = unit.TickStatus();
            if (chip > 0)
            {
                events.Add(new StatusHurt(tick, unit.Id, pulse));
                Hits.Land(unit, chip, 16, tick, events, unit.StatusSource,
                    special: pulse == StatusCondition.Burn);
            }
            if (ended)
            {
                events.Add(new StatusEnded(tick, unit.Id, pulse));
            }
            // Weather chips only on every 30th tick.
            if (tick % 30 == 0 &&
                WeatherRules.Chips(unit.Weather, unit.EffectiveSpec))
            {
                events.Add(new WeatherPulsed(tick, unit.Id));
                Hits.Land(unit, WeatherRules.Chip(unit.EffectiveSpec), 16, tick, events, null, false, false);
            }
        }
    }

    /// <summary>
    /// Internal test seam: runs the start-of-tick stage without running a
    /// whole battle.
    /// </summary>
    internal static void BeginTickForTests(List<Unit> units, int tick, List<BattleEvent> events) =>
        BeginTick(units, tick, events);

    /// <summary>
    /// Internal test seam: resolves deaths with the given potions and potion
    /// cooldowns, as the battle loop does.
    /// </summary>
    internal static void ResolveDeathsForTests(List<Unit> units, List<Hex> potions,
        int[] potionCooldownUntil, int tick, List<BattleEvent> events) =>
        ResolveDeaths(units, potions, potionCooldownUntil, tick, events);

    /// <summary>
    /// Counts down a unit's channel.  On expiry, while hits remain, the next
    /// one is queued.  A target is then acquired: a charge fires its cast, and
    /// a repeating spell lands its next hit.
    /// </summary>
    private static void Channel(Unit unit, List<Unit> units, bool[] occupancy, Projectiles projectiles, int tick, List<BattleEvent> events, DeterministicRandom rng)
    {
        // The countdown is decremented before the check. A channel set to N ticks fires on the Nth
        // call.
        if (--unit.ChannelTicks > 0)
        {
            return;
        }
        IBehaviour spell = unit.Channel!;
        bool charging = unit.ChannelCharging;
        // A channel that is still charging has not fired its cast yet, so the cast counts as hit
        // 1. The following hits are queued 15 ticks apart.
        int nextHit = charging ? 1 : unit.ChannelHit;
        if (nextHit < spell.Hits)
        {
            unit.ChannelCharging = false;
            unit.ChannelHit = nextHit + 1;
            unit.ChannelTicks = SimConstants.ChargedHitInterval;
        }
        else
        {
            // The channel is cleared before targeting, so a final hit with no target still ends
            // it.
            unit.Channel = null;
        }
        Unit? target = Targeting.Acquire(unit, units, occupancy);
        if (target is null)
        {
            return;
        }
        if (charging)
        {
            // If the charged cast misses, the queued repeat hits are dropped with it.
            if (!Cast(unit, spell, target, units, projectiles, tick, events, rng))
            {
                unit.Channel = null;
            }
        }
        else
        {
            events.Add(new SpellRepeated(tick, unit.Id, spell.Id, nextHit));
            // A walking spell's repeat walks again, as its first hit did.
            if (spell.Walks)
            {
                projectiles.Launch(unit, spell, target, tick, events, unit.ChannelDamagePercent);
            }
            else
            {
                spell.Invoke(new SpellContext(unit, units, tick, events, target, rng, unit.ChannelDamagePercent));
            }
        }
    }

    // --- actions -------------------------------------------------------------

    /// <summary>
    /// Casts a spell at the target.  A blinded caster may miss.  An empowered
    /// caster's boost and any blindness are consumed; a banked boost the spell
    /// cannot use lapses.  Returns whether the spell went off.
    /// </summary>

    private static bool Cast(Unit caster, IBehaviour spell, Unit target, List<Unit> units, Projectiles projectiles, int tick, List<BattleEvent> events, DeterministicRandom rng)
    {
        // The boost is kept for one move only. It lapses before the cast, so a spell that banks a
        // new boost on its caster keeps it.
        if (caster.EmpowerPercent > 0 && !caster.EmpowersMove(spell.DamageType))
        {
            caster.ClearEmpower();
            events.Add(new EmpowerEnded(tick, caster.Id));
        }
        events.Add(new SpellCast(tick, caster.Id, spell.Id));
        bool rolls = caster.BlindChance > 0 && spell.CanMiss;
        // At 100 or more the miss is certain and no random draw is taken. This keeps the random
        // sequence the same as at any other sure outcome.
        bool missed = rolls && (caster.BlindChance >= 100 || rng.Chance(caster.BlindChance));
        bool boosted = caster.EmpowersMove(spell.DamageType);
        int attackMultiplier = boosted ? 100 + caster.EmpowerPercent : 100;
        // The multiplier is stored so that the repeated hits of a channel deal the same boost as
        // the cast that started it.
        caster.ChannelDamagePercent = attackMultiplier;
        if (missed)
        {
            events.Add(new SpellMissed(tick, caster.Id, target.Id, spell.Id));
        }
        else if (spell.Walks)
        {
            projectiles.Launch(caster, spell, target, tick, events, attackMultiplier);
        }
        else
        {
            spell.Invoke(new SpellContext(caster, units, tick, events, target, rng, attackMultiplier));
        }
        // Empower and blindness are consumed whether the spell hit or missed.
        if (boosted)
        {
            caster.ClearEmpower();
            events.Add(new EmpowerEnded(tick, caster.Id));
        }
        if (rolls)
        {
            caster.ClearBlind();
            events.Add(new BlindEnded(tick, caster.Id));
        }
        caster.SpendMove();
        caster.AdvanceCastCount();
        caster.AttackCooldown = caster.EffectiveAttackInterval;
        FireTriggers(caster, TriggerOn.CastsMade, target, units, projectiles, tick, events, rng);
        return !missed;
    }

    /// <summary>
    /// Runs every triggered behaviour of the unit that answers the given
    /// trigger.  Walking effects are launched as projectiles.
    /// </summary>

    private static void FireTriggers(Unit unit, TriggerOn on, Unit target, List<Unit> units, Projectiles projectiles, int tick, List<BattleEvent> events, DeterministicRandom rng)
    {
        IReadOnlyList<TriggeredBehaviour>? triggers = unit.Spec.Triggered;
        if (triggers is null)
        {
            return;
        }
        for (int i = 0; i < triggers.Count; i++)
        {
            TriggeredBehaviour pair = triggers[i];
            if (pair.Trigger.On != on || !pair.Trigger.FiresFor(unit))
            {
                continue;
            }
            events.Add(new TriggerFired(tick, unit.Id, pair.Effect.Id));
            if (pair.Effect.Walks)
            {
                projectiles.Launch(unit, pair.Effect, target, tick, events);
            }
            else
            {
                pair.Effect.Invoke(new SpellContext(unit, units, tick, events, target, rng, 100));
            }
        }
    }

    /// <summary>
    /// Lands a basic attack on the target.  The attacker gains energy, its
    /// attack cooldown resets and its attack triggers fire.
    /// </summary>
    private static void Attack(Unit attacker, Unit target, List<Unit> units, Projectiles projectiles, int tick, List<BattleEvent> events, DeterministicRandom rng)
    {
        MoveSpec move = attacker.Spec.BasicAttack;
        events.Add(new UnitAttacked(tick, attacker.Id, target.Id, move.Name));
        DamageResult damage = DamageCalculator.Compute(
            attacker.EffectiveSpec, target.EffectiveSpec, move, DamageCalculator.RollFor(rng), attacker.Weather);
        attacker.GainEnergyFromAttack();
        Hits.Land(target, damage.Amount, damage.EffectivenessSixteenths, tick, events, attacker,
            move.IsSpecial, true);
        attacker.AttackCooldown = attacker.EffectiveAttackInterval;
        FireTriggers(attacker, TriggerOn.AttacksLanded, target, units, projectiles, tick, events, rng);
    }

    /// <summary>
    /// Moves the unit one square toward the goal when the next square on the
    /// path is free.
    /// </summary>
    private static bool Step(Unit unit, Hex goal, bool[] occupancy, int tick, List<BattleEvent> events)
    {
        Hex? step = Pathfinder.NextStep(unit.Position, goal, occupancy);
        // The next step can be refused when its square is already occupied, and then the unit
        // stays put.
        if (step is null || occupancy[BoardGeometry.IndexOf(step.Value)])
        {
            return false;
        }
        // Occupancy is updated at once, so units acting later in the same tick see the square as
        // taken.
        occupancy[BoardGeometry.IndexOf(unit.Position)] = false;
        occupancy[BoardGeometry.IndexOf(step.Value)] = true;
        events.Add(new UnitMoved(tick, unit.Id, unit.Position, step.Value));
        unit.Position = step.Value;
        unit.MoveCooldown = unit.EffectiveMoveInterval;
        return true;
    }

    /// <summary>
    /// Resets the occupancy grid from the living units.
    /// </summary>
    private static void RefreshOccupancy(List<Unit> units, bool[] occupancy)
    {
        Array.Clear(occupancy);
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].Alive)
            {
                occupancy[BoardGeometry.IndexOf(units[i].Position)] = true;
            }
        }
    }

    /// <summary>
    /// Reports, in unit order, every living unit's energy and cast-cut changes
    /// since the last report.
    /// </summary>
    private static void ReportEnergy(List<Unit> units, int[] reported, int[] reportedCut, int tick, List<BattleEvent> events)
    {
        for (int i = 0; i < units.Count; i++)
        {
            Unit unit = units[i];
            if (!unit.Alive)
            {
                continue;
            }
            if (unit.CurrentEnergy != reported[i])
            {
                reported[i] = unit.CurrentEnergy;
                events.Add(new EnergyChanged(tick, unit.Id, unit.CurrentEnergy));
            }
            if (unit.CastCut != reportedCut[i])
            {
                reportedCut[i] = unit.CastCut;
                events.Add(new CastCutChanged(tick, unit.Id, unit.CastCut));
            }
        }
    }

    // --- ending --------------------------------------------------------------

    /// <summary>
    /// Resolves anyone the tick dropped to zero, in unit order.  A player unit
    /// with a potion left and its potion cooldown over drinks the nearest one.
    /// It is revived with a tenth of its max HP.  Every other unit's death is
    /// resolved.
    /// </summary>
    private static void ResolveDeaths(List<Unit> units, List<Hex>
        potions, int[] potionCooldownUntil, int tick, List<BattleEvent> events)
    {
        for (int i = 0; i < units.Count; i++)
        {
            Unit unit = units[i];
            if (!unit.Alive)
            {
                continue;
            }
                if (unit.CurrentHp == 0 && unit.Team == Team.A && potions.Count > 0 &&
                    tick >= potionCooldownUntil[unit.Id])
                {
                    Hex potion = NearestPotion(potions, unit.Position);
                    potions.Remove(potion);
                    // This restores a tenth of max HP, rounded up: MaxHp 45 gives 5, and MaxHp 1
                    // gives 1.
                    int restored = (unit.Spec.Stats.MaxHp + 9) / 10;
                    unit.Revive(restored);
                    // After drinking, the same unit cannot drink again until 3 ticks have passed.
                    // A death within that window is resolved normally.
                    potionCooldownUntil[unit.Id] = tick + SimConstants.PotionCooldownTicks;
                    events.Add(new PotionUsed(tick, unit.Id, potion, restored, unit.CurrentHp));
                }
                else
                {
                    unit.ResolveDeath();
                    // ResolveDeath can leave the unit alive, and only a real death is logged.
                    if (!unit.Alive)
                    {
                        events.Add(new UnitDied(tick, unit.Id));
                    }
                }
        }
    }

    /// <summary>Nearest potion; ties fall to the lowest board index.</summary>
    private static Hex NearestPotion(List<Hex> potions, Hex from)
    {
        Hex best = potions[0];
        for (int i = 1; i < potions.Count; i++)
        {
            int distance = Hex.Distance(potions[i], from);
            // On equal distance the lower board index wins, so the choice does not depend on list
            // order.
            if (distance < Hex.Distance(best, from) ||
                (distance == Hex.Distance(best, from) &&
                 BoardGeometry.IndexOf(potions[i]) < BoardGeometry.IndexOf(best)))
            {
                best = potions[i];
            }
        }
        return best;
    }

    /// <summary>
    /// Null while both teams still stand.  A team wins the tick its last rival
    /// drops; when neither team stands, team B wins.
    /// </summary>
    private static Team? DecideWinner(List<Unit> units)
    {
        bool aAlive = false;
        bool bAlive = false;
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].Alive)
            {
                continue;
            }
            if (units[i].Team == Team.A)
            {
                aAlive = true;
            }
            else
            {
                bAlive = true;
            }
        }
        if (aAlive && bAlive)
        {
            return null;
        }
        // When neither team stands this returns team B.
        return aAlive ? Team.A : Team.B;
    }

    private static List<int> SurvivorIds(List<Unit> units)
    {
        List<int> alive = new();
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].Alive)
            {
                alive.Add(units[i].Id);
            }
        }
        return alive;
    }
}
