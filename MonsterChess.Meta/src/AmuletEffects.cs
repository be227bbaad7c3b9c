using MonsterChess.Content;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta;

/// <summary>An amulet the player carries, with how many stacks.</summary>
public sealed record OwnedAmulet(AmuletSpec Spec, int Count);

/// <summary>
/// What carried amulets mean during a fight. They change the spec, never the engine.
/// </summary>
public static class AmuletEffects
{
    /// <summary>Stat modifiers, grouped by stat before compounding.</summary>
    public static UnitSpec Apply(UnitSpec spec, IEnumerable<OwnedAmulet> amulets, int vigorPermille = 0)
    {
        Dictionary<AmuletStat, long> totals = [];

        // Each amulet's percent over all its stacks, summed per stat as permille.
        foreach (OwnedAmulet amulet in amulets)
        {
            if (amulet.Spec.Modifier is not UnitStatModifier stat)
                continue;
            // Type-limited amulets count only when the monster has one of the listed types; a null
            // list applies to every monster.
            if (stat.Types is not null && !stat.Types.Any(spec.HasType))
                continue;

            // Percent becomes permille here so it sums with vigor, which is already permille: a 5%
            // amulet with 3 stacks adds 150.
            totals[stat.Stat] = totals.GetValueOrDefault(stat.Stat) + TotalPercent(amulet) * 10L;
        }

        // Vigor raises health, attack and special attack.
        if (vigorPermille > 0)
            foreach (AmuletStat stat in (AmuletStat[])[AmuletStat.Hp, AmuletStat.Attack, AmuletStat.SpecialAttack])
                totals[stat] = totals.GetValueOrDefault(stat) + vigorPermille;

        // Nothing applied keeps the very same spec instance rather than a copy.
        if (totals.Count == 0)
            return spec;

        UnitStats stats = spec.Stats;
        // Each stat changes once from its summed permille, so two +10% amulets give +20%, not 21%.
        foreach ((AmuletStat stat, long permille) in totals)
            stats = Change(stats, stat, permille);
        return spec with { Stats = stats };
    }

    /// <summary>Percent growth and its inverse, never below 1.</summary>
    public static int Grow(int value, int total) => (int)Math.Max(1L, (long)value * (100 + total) / 100);
    /// <summary>
    /// Double overloads truncate toward zero before the floor of 1 applies.
    /// </summary>
    public static int Grow(int value, double total) => (int)Math.Max(1, value * (100 + total) / 100);
    /// <summary>
    /// Shrink(100, 25) is 80; a total of -100 divides by zero.
    /// </summary>
    public static int Shrink(int value, int total) => (int)Math.Max(1L, value * 100L / (100L + total));
    public static int Shrink(int value, double total) => (int)Math.Max(1, value * 100 / (100 + total));

    /// <summary>Stats where less is better: the energy needed and the two intervals.</summary>
    public static bool Shrinks(AmuletStat stat) =>
        stat is AmuletStat.Energy or AmuletStat.AttackSpeed or AmuletStat.MovementSpeed;

    /// <summary>Percent points an amulet gives over all its stacks, for a stat or the catch roll.</summary>
    public static int TotalPercent(OwnedAmulet amulet)
    {
        // Modifiers without a percent, such as gold or experience amounts, add nothing here.
        int percent = amulet.Spec.Modifier switch
        {
            UnitStatModifier stat => stat.Percent,
            CatchChanceModifier catching => catching.Percent,
            _ => 0,
        };
        // Capped so later sums stay far from overflowing.
        return (int)Math.Min(10737418L, (long)percent * amulet.Count);
    }

    /// <summary>Gold granted each battle.</summary>
    public static int GoldPerBattle(IEnumerable<OwnedAmulet> amulets) =>
        amulets.Sum(a => a.Spec.Modifier is GoldPerBattleModifier m ? m.Amount * a.Count : 0);

    /// <summary>Experience granted each battle.</summary>
    public static int XpPerBattle(IEnumerable<OwnedAmulet> amulets) =>
        amulets.Sum(a => a.Spec.Modifier is XpPerBattleModifier m ? m.Amount * a.Count : 0);

    /// <summary>Health granted once a battle is won.</summary>
    public static int HpPerWin(IEnumerable<OwnedAmulet> amulets) =>
        amulets.Sum(a => a.Spec.Modifier is HpPerWinModifier m ? m.Amount * a.Count : 0);

    /// <summary>How much the interest cap is raised.</summary>
    public static int InterestCap(IEnumerable<OwnedAmulet> amulets) =>
        amulets.Sum(a => a.Spec.Modifier is InterestCapModifier m ? m.Amount * a.Count : 0);

    /// <summary>
    /// Each catch amulet is capped through TotalPercent, but the sum across amulets is not.
    /// </summary>
    public static int CatchPercent(IEnumerable<OwnedAmulet> amulets) =>
        amulets.Sum(a => a.Spec.Modifier is CatchChanceModifier ? TotalPercent(a) : 0);

    /// <summary>
    /// The sum is taken in long before capping at 25, so large stack counts cannot overflow the
    /// total.
    /// </summary>
    public static int ShinyChance(IEnumerable<OwnedAmulet> amulets) =>
        (int)Math.Min(25L, amulets.Sum(a => a.Spec.Modifier is ShinyChanceModifier m ? (long)m.Amount * a.Count : 0L));

    // Grows one stat by the permille, or shrinks it where less is better; never below 1.
    private static UnitStats Change(UnitStats s, AmuletStat stat, long permille)
    {
        return stat switch
        {
            AmuletStat.Hp                  => s with { MaxHp = Changed(s.MaxHp) },
            AmuletStat.Attack              => s with { Attack = Changed(s.Attack) },
            AmuletStat.Defense             => s with { Defense = Changed(s.Defense) },
            AmuletStat.SpecialAttack       => s with { SpecialAttack = Changed(s.SpecialAttack) },
            AmuletStat.SpecialDefense      => s with { SpecialDefense = Changed(s.SpecialDefense) },
            AmuletStat.Energy              => s with { EnergyMax = Changed(s.EnergyMax) },
            AmuletStat.EnergyOnHit         => s with { EnergyPerAttack = Changed(s.EnergyPerAttack) },
            AmuletStat.AttackSpeed         => s with { AttackInterval = Changed(s.AttackInterval) },
            AmuletStat.MovementSpeed       => s with { MoveInterval = Changed(s.MoveInterval) },
            _ => throw new ArgumentOutOfRangeException(nameof(stat), stat, "Not a changeable stat."),
        };

        // Shrinking divides rather than subtracts, so the interval never reaches zero: +1000
        // permille halves 800 to 400, where growing would double it.
        int Changed(int value) => Shrinks(stat)
            ? (int)Math.Max(1, (long)value * 1000 / (1000 + permille))
            : (int)Math.Max(1, (long)value * (1000 + permille) / 1000);
    }
}
