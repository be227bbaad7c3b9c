using MonsterChess.Sim.Core;
using MonsterChess.Sim.Units;

namespace MonsterChess.Playback;

/// <summary>The displayed track of effects that do not belong to one unit: the marks a spell leaves
/// on the ground, the kicks of landings and steps, and each side's board flare after a kill.</summary>
/// <remarks>Sampling returns only the entries still alive at the asked tick, so the scene can be
/// asked for at any tick of the playback.</remarks>
internal sealed class SceneryTrack
{
    // A landing kick lasts longer than a step kick.
    private const int LandingTicks = 18;
    private const int StepTicks = 8;
    private const double BoardFlareTicks = 20;

    private readonly record struct TimedMark(Hex At, string SpellId, int Start);

    private readonly record struct TimedKick(Hex At, KickKind Kind, int Start);

    private readonly List<TimedMark> marks = [];
    private readonly List<TimedKick> kicks = [];
    // Ticks at which a unit of the other team died; each side's board flares on its own kills.
    private readonly List<int> killsByA = [];
    private readonly List<int> killsByB = [];

    public void AddSpellHit(Hex at, string spellId, int start)
    {
        marks.Add(new(at, spellId, start));
        kicks.Add(new(at, KickKind.Landing, start));
    }

    public void AddStep(Hex to, int tick) => kicks.Add(new(to, KickKind.Step, tick));

    public void AddDeath(Team died, int tick)
        => (died == Team.A ? killsByB : killsByA).Add(tick);

    /// <summary>
    /// Sample walks marks newest-last, so they must be in start order before sampling; kicks are
    /// never sorted and need no order.
    /// </summary>
    public void Seal() => marks.Sort((x, y) => x.Start.CompareTo(y.Start));

    public Scenery Sample(double tick)
    {
        List<GroundMark> liveMarks = [];
        Dictionary<Hex, int> rank = [];

        // Newest first, so the rank counts the live marks above this one on its square.
        for (int i = marks.Count - 1; i >= 0; i--)
        {
            TimedMark mark = marks[i];
            if (mark.Start > tick) continue;
            int above = rank.GetValueOrDefault(mark.At);
            rank[mark.At] = above + 1;
            liveMarks.Add(new(mark.At, mark.SpellId, mark.Start, above));
        }

        // Back to oldest first, so the marks draw bottom to top.
        liveMarks.Reverse();

        List<Kick> liveKicks = [];
        foreach (TimedKick kick in kicks)
        {
            // Age is fractional between ticks, so a kick at start 10 sampled at 17.5 is 7.5 ticks
            // old and a step still shows.
            double age = tick - kick.Start;
            int duration = kick.Kind == KickKind.Step ? StepTicks : LandingTicks;
            if (age >= 0 && age < duration) liveKicks.Add(new(kick.At, kick.Kind, kick.Start, age));
        }

        return new(liveMarks, liveKicks, Flare(killsByA, tick), Flare(killsByB, tick));
    }

    // Full at the kill, fading to nothing BoardFlareTicks later; overlapping kills keep the brightest.
    private static double Flare(List<int> kills, double tick)
    {
        var lit = 0.0;
        foreach (int kill in kills)
        {
            var age = tick - kill;
            if (age >= 0 && age < BoardFlareTicks)
                lit = Math.Max(lit, 1 - age / BoardFlareTicks);
        }

        return lit;
    }
}
