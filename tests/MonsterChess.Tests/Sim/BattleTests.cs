using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Sim;

public class BattleTests
{
    /// <summary>A test move: a special Normal hit on each victim, with an optional sure status or stun.</summary>
    private sealed record TestMove(string Id, StatusCondition Status = StatusCondition.None,
        int ChargeTicks = 0, int Hits = 1, bool Walks = false, int? Range = null, int Stun = 0) : IBehaviour
    {
        public ElementType? DamageType => ElementType.Normal;
        public void Invoke(SpellContext context) => Strike(context, [context.Target]);
        public void Strike(SpellContext context, IReadOnlyList<Unit> victims)
        {
            foreach (var victim in victims)
            {
                var move = new MoveSpec(Id, ElementType.Normal, 30, MoveCategory.Special);
                context.DealDamage(victim, move);
                if (Status != StatusCondition.None) context.ApplyStatus(victim, Status, 100);
                if (Stun > 0) context.Stun(victim, move, Stun);
            }
        }
    }

    /// <summary>A test move that banks a boost for the caster's next move of one type.</summary>
    private sealed record Bank(string Id, ElementType Type) : IBehaviour
    {
        public void Invoke(SpellContext context) => context.Empower(context.Caster, 100, Type);
    }

    private static UnitSpec Spec(string id, int hp = 100, int range = 1, int energyMax = 30,
        IBehaviour[]? moves = null, UnitSpec? into = null) =>
        new(id, ElementType.Normal, null, new UnitStats(hp, 50, 40, 50, 40, energyMax, 10, 20, 10, range),
            new MoveSpec("Tackle", ElementType.Normal, 40), moves, TransformInto: into);

    private static readonly BattleSetup Skirmish = new(
        [new(Spec("a1"), 2, 1), new(Spec("a2", range: 3), 4, 0)],
        [new(Spec("b1"), 3, 6), new(Spec("b2"), 5, 7)], 7);

    /// <summary>
    /// A transformer, a charger with a walking three-hit move, and foes that paralyse and confuse.
    /// </summary>
    private static readonly BattleResult Showcase = BattleSimulator.Run(new BattleSetup(
        [new(Spec("ditto", 400, into: Spec("mew", 400, moves: [new TestMove("beam", Walks: true)])), 1, 0),
         new(Spec("charger", 400, moves: [new TestMove("charge", ChargeTicks: 20),
             new TestMove("triple", Hits: 3, Walks: true)]), 3, 1)],
        [new(Spec("para", 400, moves: [new TestMove("zap", StatusCondition.Paralysis)]), 2, 6),
         new(Spec("confuser", 400, range: 2, moves: [new TestMove("swirl", StatusCondition.Confusion, Range: 2)]), 4, 7)],
        7));

    [Fact]
    public void SmallTeamsWalkStrikeAndFaintUntilOneSideWins()
    {
        var result = BattleSimulator.Run(Skirmish);
        var events = result.Events;

        Assert.Contains(events, e => e is UnitMoved);
        Assert.Contains(events, e => e is UnitAttacked);
        var died = events.OfType<UnitDied>().Select(e => e.UnitId).ToArray();
        Assert.NotEmpty(died);
        Assert.Equal(new BattleEnded(result.Ticks, result.Winner), events[^1]);
        var spawned = events.OfType<UnitSpawned>().ToDictionary(e => e.UnitId, e => e.Team);
        Assert.All(result.SurvivingUnitIds, id => Assert.Equal(result.Winner, spawned[id]));
        Assert.All(spawned.Where(pair => pair.Value != result.Winner), pair => Assert.Contains(pair.Key, died));
    }

    [Fact]
    public void TheSameSeedGivesTheSameTranscript()
    {
        var first = BattleLog.Serialize(BattleSimulator.Run(Skirmish).Events);

        Assert.Equal(first, BattleLog.Serialize(BattleSimulator.Run(Skirmish).Events));
        Assert.NotEqual(first, BattleLog.Serialize(BattleSimulator.Run(Skirmish with { Seed = 8 }).Events));
    }

    [Fact]
    public void ChargesRepeatsTransformsAndStatusesShowInTheTranscript()
    {
        var events = Showcase.Events;
        var lines = BattleLog.Serialize(events).Split('\n');

        Assert.Equal(events.Count + 1, lines.Length);
        // The transform is a cast, with the new form shown on the same tick right after it.
        var transform = events.ToList().FindIndex(e => e is SpellCast { SpellId: "transform" });
        Assert.Equal(new UnitTransformed(1, 0, "mew", 400, 30), events[transform + 1]);
        // A charge fires its cast once its ticks have run out.
        var charge = Assert.Single(events.OfType<SpellCharging>());
        Assert.Contains(new SpellCast(charge.Tick + charge.Ticks, charge.CasterId, "charge"), events);
        // Each repeat of a walking move walks again, 15 ticks after the hit before it.
        var repeats = events.OfType<SpellRepeated>().ToList();
        Assert.Equal([2, 3], repeats.Select(r => r.Hit));
        Assert.Equal(repeats[0].Tick + 15, repeats[1].Tick);
        foreach (var repeat in repeats)
        {
            var at = events.ToList().IndexOf(repeat);
            Assert.Equal(repeat.SpellId, Assert.IsType<ProjectileLaunched>(events[at + 1]).SpellId);
        }
        Assert.Contains(events, e => e is TurnSkipped);
        // A confused unit's self-hit follows its StatusHurt, typeless and from no one.
        var hurt = events.ToList().FindIndex(e => e is StatusHurt { Condition: StatusCondition.Confusion });
        var selfHit = Assert.IsType<DamageDealt>(events[hurt + 1]);
        Assert.Equal((((StatusHurt)events[hurt]).UnitId, 16, -1), (selfHit.TargetId, selfHit.EffectivenessSixteenths, selfHit.SourceId));
    }

    [Fact]
    public void EveryEventTypeHasATranscriptLine()
    {
        var types = typeof(BattleEvent).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(BattleEvent)) && !type.IsAbstract);
        foreach (var type in types)
        {
            var constructor = type.GetConstructors().Single();
            var arguments = constructor.GetParameters().Select(p =>
                p.ParameterType == typeof(string) ? "x"
                : p.ParameterType == typeof(IReadOnlyList<int>) ? new[] { 1, 2 }
                : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            var line = BattleLog.Format((BattleEvent)constructor.Invoke(arguments));
            Assert.StartsWith("0000 ", line);
        }
        // Positions print as row,col.
        Assert.Contains(" at=0,3 ", BattleLog.Format(new UnitSpawned(0, 0, Team.A, "x", BoardGeometry.FromOffset(3, 0), 1, 1)));
    }

    [Fact]
    public void ASleepingOrStunnedUnitDoesNothingUntilItWakes()
    {
        var foe = Spec("foe", 400, energyMax: 0, moves: [new TestMove("doze", StatusCondition.Sleep), new TestMove("bash", Stun: 40)]);
        var events = BattleSimulator.Run(new BattleSetup([new(Spec("a", 400), 3, 3)], [new(foe, 3, 4)], 1)).Events;

        var held = events.OfType<StatusApplied>().Select(e => (e.Tick, e.Ticks))
            .Concat(events.OfType<UnitStunned>().Select(e => (e.Tick, e.Ticks))).ToList();
        Assert.Equal([40, 90], held.Select(h => h.Ticks).Distinct().Order());
        Assert.All(held, h => Assert.DoesNotContain(events, e => e.Tick > h.Tick && e.Tick < h.Tick + h.Ticks
            && e is UnitAttacked { AttackerId: 0 } or UnitMoved { UnitId: 0 }));
        Assert.Contains(events, e => e is UnitAttacked { AttackerId: 0 });
    }

    [Fact]
    public void AMoveOffItsLineWalksToACellItCanBeCastFrom()
    {
        // Energy 0 means every ready attack picks the move; the foe stands out of every walk line.
        var caster = Spec("caster", energyMax: 0, moves: [new TestMove("beam", Walks: true)]);
        var result = BattleSimulator.Run(new BattleSetup([new(caster, 0, 0)], [new(Spec("foe", 300, range: 9), 4, 7)], 1));

        // It launches from the nearest cell on a walk line with the foe, not from wherever the walk
        // toward the foe first meets one.
        var launch = result.Events.OfType<ProjectileLaunched>().First();
        Assert.Equal((BoardGeometry.FromOffset(4, 3), WalkDirection.Up), (launch.From, launch.Direction));
    }

    [Fact]
    public void ABankedBoostLapsesOnAMoveOfAnotherTypeAndRidesAWalkedOne()
    {
        var caster = Spec("caster", 400, energyMax: 0, moves: [new Bank("fire", ElementType.Fire),
            new TestMove("plain", Walks: true), new Bank("normal", ElementType.Normal), new TestMove("boosted", Walks: true)]);
        var foe = Spec("foe", 400);
        var events = BattleSimulator.Run(new BattleSetup([new(caster, 3, 0)], [new(foe, 3, 4)], 1)).Events.ToList();

        // The fire boost lapses as the normal move is cast, not as it is banked.
        Assert.IsType<EmpowerEnded>(events[events.FindIndex(e => e is SpellCast { SpellId: "plain" }) - 1]);
        // The normal boost rides the walked move to its strike: doubled, it beats any plain roll.
        var struck = events.FindIndex(e => e is ProjectileStruck { SpellId: "boosted" });
        var unboosted = DamageCalculator.Compute(caster, foe, new MoveSpec("boosted", ElementType.Normal, 30, MoveCategory.Special), 100);
        Assert.True(Assert.IsType<DamageDealt>(events[struck + 1]).Amount > unboosted.Amount);
    }

    [Fact]
    public void StunEndsWithTheCooldownsStartingAfresh()
    {
        var unit = new Unit(0, Team.A, Spec("a"), BoardGeometry.FromOffset(0, 0));
        unit.Stun(2);
        List<BattleEvent> events = [];

        BattleSimulator.BeginTickForTests([unit], 1, events);
        BattleSimulator.BeginTickForTests([unit], 2, events);

        Assert.Equal([new StunEnded(2, 0)], events);
        Assert.Equal((20, 10), (unit.AttackCooldown, unit.MoveCooldown));
    }

    [Fact]
    public void GrowthGivesTeamBItsFormsAndFitsTheirMoves()
    {
        // Two moves grow into one; the reinforcement has no growth slot though the list has two.
        var boss = Spec("boss", 300, moves: [new TestMove("m1"), new TestMove("m2")]);
        var grown = Spec("grown", 300, moves: [new TestMove("m1")]);
        var result = BattleSimulator.Run(new BattleSetup(
            [new(Spec("a", 300), 3, 3), new(Spec("b", 300), 4, 3)], [new(boss, 3, 4)], 3,
            TeamBReinforcement: Spec("minion", 40), TeamBGrowth: new TeamBGrowth([grown, grown], [95, 90])));

        Assert.Equal([2], result.Events.OfType<UnitGrew>().Select(e => e.UnitId));
    }
}
