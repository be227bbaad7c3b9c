using MonsterChess.Content;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Boosts;

/// <summary>Boosts in the one way that ever reaches a battle.</summary>
/// Everything else rebuilds from `Species`, so an owned monster's vitamins, worn
/// amulets, cast cuts and resonance would simply not happen when its team played.
/// A spec is frozen once a run starts, which is what makes this safe: it is built
/// at placement, after every change to such a monster, and the scene asks each
/// placed slot for its monster's one spec (Horde.BattleSpec). See BoostRules for
/// what each of these numbers is.
public static class BoostEffects
{
    /// Stat vitamins, the same change an amulet makes.
    /// Attack interval, which is Carbos's, is a shortening, so AmuletEffects.Shrink.
    public static UnitSpec ApplyVitamins(UnitSpec spec, OwnedMonster monster)
    {
        // Stats are threaded through each kind in turn, so several vitamins on one monster stack
        // onto the same record.
        var stats = spec.Stats;
        var any = false;
        foreach (Vitamin kind in Enum.GetValues<Vitamin>())
        {
            var count = monster.Vitamins(kind);
            if (count <= 0)
                continue;
            stats = Change(stats, BoostRules.Stat(kind), BoostRules.TotalPercent(count));
            any = true;
        }
        // With no vitamins at all the spec is returned as it came, with no copy made.
        return any ? spec with { Stats = stats } : spec;
    }

    /// Each cut move is wrapped so it casts sooner; the move itself is left as it is.
    public static UnitSpec ApplyCastCuts(UnitSpec spec, OwnedMonster monster)
    {
        if (spec.Moves is null)
            return spec;
        IBehaviour[]? moves = null;
        // A monster may carry an empty slot among its moves. Cuts apply to its
        // real moves, counted past the empty slots, so `real` indexes the spec's
        // moves while `i` indexes the monster's slots.
        var real = -1;
        // A monster has four move slots; `real` stays below the spec's move count only if the spec
        // holds one move per filled slot.
        for (var i = 0; i < 4; i++)
        {
            if (monster.Moves[i] is null)
                continue;
            real++;
            var cut = monster.CastCut(i);
            if (cut <= 0)
                continue;
            // The moves are copied on the first cut only, so the incoming spec's array is never
            // written to.
            moves ??= spec.Moves.ToArray();
            moves[real] = new CastCutMove(moves[real], cut);
        }
        return moves is null ? spec : spec with { Moves = moves };
    }

    /// <summary>Resonance: every stat up by the monster's permille, both intervals shorter by as much.</summary>
    public static UnitSpec ApplyHerd(UnitSpec spec, OwnedMonster monster)
    {
        // Zero or negative resonance leaves the spec untouched.
        var permille = monster.HerdPermille;
        if (permille <= 0)
            return spec;
        var stats = spec.Stats;
        return spec with
        {
            Stats = stats with
            {
                MaxHp = Boosted(stats.MaxHp),
                Attack = Boosted(stats.Attack),
                Defense = Boosted(stats.Defense),
                SpecialAttack = Boosted(stats.SpecialAttack),
                SpecialDefense = Boosted(stats.SpecialDefense),
                AttackInterval = Quicker(stats.AttackInterval),
                MoveInterval = Quicker(stats.MoveInterval),
            },
        };

        // Widened to long so a large stat times (1000 + permille) cannot overflow, and floored at
        // 1. For example, 200 at 50 permille gives 200 * 1050 / 1000 = 210.
        int Boosted(int value) =>
            (int)Math.Max(1L, (long)value * (1000 + permille) / 1000);

        // Dividing by (1000 + permille) shortens an interval by the same ratio that stats grow.
        // For example, 1000 at 50 permille gives 1000 * 1000 / 1050 = 952. The result is never
        // below 1.
        int Quicker(int value) =>
            (int)Math.Max(1L, (long)value * 1000 / (1000 + permille));
    }

    /// Every boost a run's monster carries, onto a stock battle spec.
    public static UnitSpec Apply(UnitSpec spec, OwnedMonster monster) =>
        ApplyHerd(ApplyCastCuts(ApplyVitamins(spec, monster), monster), monster);

    /// <summary>
    /// Vitamins only ever map to these six stats, so the throw marks an AmuletStat that no vitamin
    /// raises.
    /// </summary>
    private static UnitStats Change(UnitStats s, AmuletStat stat, double total) => stat switch
    {
        AmuletStat.Hp => s with { MaxHp = AmuletEffects.Grow(s.MaxHp, total) },
        AmuletStat.Attack => s with { Attack = AmuletEffects.Grow(s.Attack, total) },
        AmuletStat.Defense => s with { Defense = AmuletEffects.Grow(s.Defense, total) },
        AmuletStat.SpecialAttack => s with { SpecialAttack = AmuletEffects.Grow(s.SpecialAttack, total) },
        AmuletStat.SpecialDefense => s with { SpecialDefense = AmuletEffects.Grow(s.SpecialDefense, total) },
        AmuletStat.AttackSpeed => s with { AttackInterval = AmuletEffects.Shrink(s.AttackInterval, total) },
        _ => throw new ArgumentOutOfRangeException(nameof(stat), stat, "Not a stat a vitamin raises."),
    };
}
