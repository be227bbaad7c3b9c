using System.Collections.Generic;
using System.Linq;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Run;

// A species and its count.
public sealed record DamageCounter(int SpeciesId, int Count);

// Where one enemy unit died, and when. EnemyIndex follows Team B's order.
public readonly record struct DeathSite(int EnemyIndex, Hex At, int Tick);

public static class DeathSites
{
    // Follows each Team B unit from its starting hex through UnitSpawned and
    // UnitMoved events and records where and when it died. Units outside
    // Team B's id range are skipped.
    public static IReadOnlyList<DeathSite> Of(BattleSetup setup,
        IReadOnlyList<BattleEvent> events)
    {
        int teamA = setup.TeamA.Count;
        int teamB = setup.TeamB.Count;

        // Holds the last known hex of each Team B unit. It starts from the setup position and is
        // overwritten by spawn and move events.
        var lastAt = new Hex[teamB];
        for (int i = 0; i < lastAt.Length; i++)
            lastAt[i] = BoardGeometry.FromOffset(
                setup.TeamB[i].Column, setup.TeamB[i].Row);

        var sites = new List<DeathSite>();
        foreach (var e in events)
        {
            switch (e)
            {
                // Team B ids follow Team A's, so the index is UnitId - teamA. With teamA = 3 and
                // teamB = 2, ids 3 and 4 map to indexes 0 and 1.
                case UnitSpawned x when x.UnitId >= teamA && x.UnitId < teamA + teamB:
                    lastAt[x.UnitId - teamA] = x.At;
                    break;
                case UnitMoved x when x.UnitId >= teamA && x.UnitId < teamA + teamB:
                    lastAt[x.UnitId - teamA] = x.To;
                    break;
                // The death site is whatever hex was last recorded before this event, so the
                // events must be in order.
                case UnitDied x when x.UnitId >= teamA && x.UnitId < teamA + teamB:
                    sites.Add(new DeathSite(
                        x.UnitId - teamA, lastAt[x.UnitId - teamA], x.Tick));
                    break;
            }
        }
        // Sites come out in event order. A unit with no UnitDied event gets no entry.
        return sites;
    }
}
