/*
 * Checks how a battle's event list turns into sound effect cues on ticks, and how music is picked
 * for each run phase, fight and ending. SfxCues.Schedule reads the events together with a lookup
 * from spell id to element type. The MusicCues cases cover which pool or track applies and how
 * Draw chooses the next track from a pool.
 */
using MonsterChess.Content;
using MonsterChess.Meta.Audio;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using Xunit;

namespace MonsterChess.Tests.Audio;

public class AudioCueTests
{
    /// <summary>
    /// Gives null for an id the catalog lacks, which is how the no_such_spell case ends up with no
    /// cue.
    /// </summary>
    static ElementType? SpellType(string id) => GameData.Catalog.Spells.TryGetValue(id, out var s) ? s.Type : null;

    /// <summary>
    /// Every test unit is built at level 20 from its catalog species, with exactly the moves named.
    /// </summary>
    static UnitPlacement Unit(string simId, int column, int row, params string[] moves)
    {
        var catalog = GameData.Catalog;
        return new(catalog.ToUnitSpec(catalog.BySimId(simId), 20, new MoveSet(moves)), column, row);
    }

    [Fact]
    public void CuesOfASimulatedBattleFallOnTheTicksOfTheirEvents()
    {
        var result = BattleSimulator.Run(new BattleSetup(
            [Unit("flareon", 2, 1, "tackle", "fire_blast"), Unit("jolteon", 4, 1, "thunderbolt")],
            [Unit("vaporeon", 2, 6, "water_gun"), Unit("hitmonchan", 4, 5, "karate_chop")], Seed: 7));
        // Seed 7 keeps the simulated events, and so the schedule, the same from run to run.
        var cues = SfxCues.Schedule(result.Events, SpellType);

        var ticks = result.Events.Select(e => e.Tick).ToHashSet();
        Assert.All(cues, c => Assert.Contains(c.Tick, ticks));
        // Comparing the count with the distinct count shows that no (tick, cue) pair appears
        // twice.
        Assert.Equal(cues.Count, cues.Distinct().Count());
        var casts = result.Events.OfType<SpellCast>().ToArray();
        Assert.NotEmpty(casts);
        Assert.All(casts, c => Assert.Contains((c.Tick, SfxCues.ForType(SpellType(c.SpellId)!.Value)), cues));
        Assert.All(result.Events.OfType<UnitDied>(), d => Assert.Contains((d.Tick, SfxCue.Faint), cues));
        // The fight's track, then its ending's, then back to the route.
        Assert.Equal((MusicTrack.Victory, MusicTrack.Defeat), (MusicCues.ForWinner(Team.A), MusicCues.ForWinner(Team.B)));
        var ending = MusicCues.ForWinner(result.Winner);
        Assert.False(MusicCues.Loops(ending));
        // The ending track does not loop; after it, play returns to the same RoutePool instance.
        Assert.Same(MusicCues.RoutePool, MusicCues.AfterEnding(ending));
    }

    /// <summary>
    /// In these cases a DamageDealt fourth argument of 32 reads as HitSuper, 16 as Hit and 8 as
    /// HitResisted, while a third argument of 0 gives HitBlocked whatever the fourth is.
    /// </summary>
    public static TheoryData<BattleEvent[], (int, SfxCue)[]> Blows => new()
    {
        // A blow sounds by how well it landed, on its swing's tick.
        { [new UnitAttacked(3, 0, 1, "tackle"), new DamageDealt(3, 1, 9, 32, 50)], [(3, SfxCue.HitSuper)] },
        { [new UnitAttacked(3, 0, 1, "tackle"), new DamageDealt(3, 1, 9, 16, 50)], [(3, SfxCue.Hit)] },
        { [new UnitAttacked(3, 0, 1, "tackle"), new DamageDealt(3, 1, 9, 8, 50)], [(3, SfxCue.HitResisted)] },
        { [new UnitAttacked(3, 0, 1, "tackle"), new DamageDealt(3, 1, 0, 16, 50)], [(3, SfxCue.HitBlocked)] },
        // Damage off a swing's tick, and a status's own hurt, sound as a status tick, once.
        { [new UnitAttacked(3, 0, 1, "tackle"), new DamageDealt(5, 1, 9, 16, 50)], [(5, SfxCue.StatusTick)] },
        { [new StatusHurt(6, 1, StatusCondition.Burn), new DamageDealt(6, 1, 4, 16, 40)], [(6, SfxCue.StatusTick)] },
        // Transform has its own cue, an unknown spell none, and a cue sounds once a tick.
        { [new SpellCast(2, 0, "transform"), new SpellCast(2, 1, "no_such_spell")], [(2, SfxCue.Transform)] },
        { [new SpellCast(4, 0, "ice_beam"), new SpellCast(4, 1, "ice_beam")], [(4, SfxCue.CastIce)] },
    };

    [Theory, MemberData(nameof(Blows))]
    public void ScheduleSoundsEachEventOnce(BattleEvent[] events, (int, SfxCue)[] expected) =>
        Assert.Equal(expected, SfxCues.Schedule(events, SpellType));

    [Theory]
    [InlineData(ElementType.Normal, "cast_normal")]
    [InlineData(ElementType.Fairy, "cast_fairy")]
    public void EachTypeHasItsCastCue(ElementType type, string id) => Assert.Equal(id, SfxCues.Id(SfxCues.ForType(type)));

    [Fact]
    public void EachPhaseBetweenFightsHasItsPool()
    {
        // Battle has no pool, since fights choose by node kind through ForBattle, so asking for it
        // throws. Placement uses the preparation pool and every other phase the route pool.
        foreach (var phase in Enum.GetValues<RunPhase>())
            if (phase == RunPhase.Battle)
                Assert.Throws<ArgumentOutOfRangeException>(() => MusicCues.ForPhase(phase));
            else
                Assert.Same(phase == RunPhase.Placement ? MusicCues.PreparationPool : MusicCues.RoutePool, MusicCues.ForPhase(phase));
    }

    [Theory]
    [InlineData(NodeKind.Wild, MusicTrack.WildBattle)]
    [InlineData(NodeKind.Elite, MusicTrack.TrainerBattle)]
    [InlineData(NodeKind.Mimic, MusicTrack.TrainerBattle)]
    [InlineData(NodeKind.Boss, MusicTrack.BossBattle)]
    public void EachFightHasItsTrack(NodeKind kind, MusicTrack track) => Assert.Equal(track, MusicCues.ForBattle(kind));

    [Fact]
    public void DrawKeepsAPlayingTrackAndNeverRepeatsTheLast()
    {
        var pool = MusicCues.RoutePool;
        // The track playing is pool[2], which belongs to the pool, so it is kept and the random
        // function, which throws if called, is never used.
        Assert.Equal(pool[2], MusicCues.Draw(pool, pool[2], pool[0], _ => throw new InvalidOperationException()));
        // With a non-pool track playing and pool[1] played last, the random function is asked for
        // one of Count - 1 choices. Returning 0 up to Count - 2 walks the pool in order while
        // skipping pool[1].
        var drawn = Enumerable.Range(0, pool.Count - 1).Select(i => MusicCues.Draw(pool, MusicTrack.Victory, pool[1], n =>
        {
            Assert.Equal(pool.Count - 1, n);
            return i;
        }));
        Assert.Equal(pool.Where(t => t != pool[1]), drawn);
    }
}
