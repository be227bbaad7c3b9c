using MonsterChess.Meta.Run;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Audio;

/// Which track plays for a run's phase, and the draw when one track gives way
/// to another (docs/features/15-issues.md). Pure, so a test walks a run without playing audio.
public static class MusicCues
{
    /// On the map, and around it.
    public static readonly IReadOnlyList<MusicTrack> RoutePool =
        [MusicTrack.Lobby, MusicTrack.MeadowRoad, MusicTrack.OverTheFarHills, MusicTrack.ShadowOfTheSummit];

    /// While the team is placed before a fight.
    public static readonly IReadOnlyList<MusicTrack> PreparationPool =
        [MusicTrack.PreFight, MusicTrack.FirstFormation, MusicTrack.TightenTheRanks, MusicTrack.LastLineBeforeTheSummit];

    /// What plays while the run waits between fights. A battle's phase throws:
    /// its music comes from ForBattle.
    public static IReadOnlyList<MusicTrack> ForPhase(RunPhase phase) => phase switch
    {
        RunPhase.ChoosingStarter or RunPhase.OnMap or RunPhase.Picking or RunPhase.Lost => RoutePool,
        RunPhase.Placement => PreparationPool,
        _ => throw new ArgumentOutOfRangeException(nameof(phase), phase, "Battles use ForBattle."),
    };

    /// The track to play from a pool: the current one while the pool holds it,
    /// otherwise a draw that skips the one that just ended.
    public static MusicTrack Draw(IReadOnlyList<MusicTrack> pool, MusicTrack current, MusicTrack last, Func<int, int> pick)
    {
        // A track that the new pool still holds keeps playing instead of restarting.
        if (pool.Contains(current))
            return current;
        // If `last` is the pool's only track, `others` is empty and the pick has nothing to land
        // on.
        var others = pool.Where(t => t != last).ToArray();
        // `pick` takes a count and must return an index in 0..count-1.
        return others[pick(others.Length)];
    }

    /// The fight's track, by what it is.
    public static MusicTrack ForBattle(NodeKind kind) => kind switch
    {
        NodeKind.Wild => MusicTrack.WildBattle,
        NodeKind.Elite => MusicTrack.TrainerBattle,
        NodeKind.Boss => MusicTrack.BossBattle,
        NodeKind.Mimic => MusicTrack.TrainerBattle,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "No fight at this node."),
    };

    /// <summary>
    /// Any team other than the player's, A, reads as a defeat.
    /// </summary>
    public static MusicTrack ForWinner(Team winner) =>
        winner == Team.A ? MusicTrack.Victory : MusicTrack.Defeat;

    /// Which pool follows a fight's ending once it ends, or null for any other track.
    public static IReadOnlyList<MusicTrack>? AfterEnding(MusicTrack track) =>
        track is MusicTrack.Victory or MusicTrack.Defeat ? RoutePool : null;

    /// Whether a track loops: all but the lobby's and a fight's ending.
    public static bool Loops(MusicTrack track) =>
        track is not (MusicTrack.Lobby or MusicTrack.Victory or MusicTrack.Defeat);
}
