using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Units;

namespace MonsterChess.Playback;

/// <summary>Which side stands better at a time cap: each team's pooled health share, read off
/// the frame's units. The renderer shows it and nothing else.</summary>
public readonly record struct TimeoutStanding(int PermilleA, int PermilleB)
{
    private const double TimeoutTicks = 2700;
    private const double TicksPerSecond = 30;

    /// <summary>Team A's share of the pooled health as a fraction, for the gauge's fill.</summary>
    public double ShareA => PermilleA + PermilleB == 0 ? 0.5 : (double)PermilleA / (PermilleA + PermilleB);

    public static TimeoutStanding Of(IReadOnlyList<UnitFrame> units)
    {
        long heldA = 0, maxA = 0, heldB = 0, maxB = 0;
        foreach (var unit in units)
        {
            // Every unit not on team A is pooled with team B.
            if (unit.Team == Team.A) { heldA += unit.Hp; maxA += unit.MaxHp; }
            else { heldB += unit.Hp; maxB += unit.MaxHp; }
        }

        return new(HealthShare.Permille(heldA, maxA), HealthShare.Permille(heldB, maxB));
    }

    /// <summary>Seconds left to the cap at <paramref name="tick"/>, rounded up so the shown
    /// count never outruns the real moment.</summary>
    public static int SecondsLeft(double tick)
        => (int)Math.Ceiling(Math.Max(0, TimeoutTicks - tick) / TicksPerSecond);
}
