using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Sim;

public class BattleTests
{
    /// <summary>A test move: a special Normal hit on each victim, with an optional sure status.</summary>
    private sealed record TestMove(string Id, StatusCondition Status = StatusCondition.None,
        int ChargeTicks = 0, int Hits = 1, bool Walks = false, int? Range = null) : IBehaviour
    {
        public ElementType? DamageType => ElementType.Normal;
        public void Invoke(SpellContext context) => Strike(context, [context.Target]);
        public void Strike(SpellContext context, IReadOnlyList<Unit> victims)
        {
            foreach (var victim in victims)
            {
                context.DealDamage(victim, new MoveSpec(Id, ElementType.Normal, 30, MoveCategory.Special));
                if (Status != StatusCondition.None) context.ApplyStatus(victim, Status, 100);
            }
        }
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
    public void AMoveOffItsLineWalksToACellItCanBeCastFrom()
    {
        // Energy 0 means every ready attack picks the move; the foe stands out of every walk line.
        var caster = Spec("caster", energyMax: 0, moves: [new TestMove("beam", Walks: true)]);
        var result = BattleSimulator.Run(new BattleSetup([new(caster, 0, 0)], [new(Spec("foe", 300, range: 9), 4, 7)], 1));

        var events = result.Events.ToList();
        var launch = events.OfType<ProjectileLaunched>().First();
        Assert.Contains(events.Take(events.IndexOf(launch)), e => e is UnitMoved { UnitId: 0 });
        Assert.NotNull(WalkPath.DirectionTo(launch.From, BoardGeometry.FromOffset(4, 7)));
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
