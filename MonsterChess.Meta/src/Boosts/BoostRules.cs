using MonsterChess.Content;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Boosts;

/// <summary>What in-run boosts are worth, bought or found (docs/features/07-boosts.md).</summary>
public static class BoostRules
{
    /// <summary>What one vitamin adds to its stat, in percent, for the first MaxPerVitamin.</summary>
    public const int VitaminPercent = 5;
    /// <summary>
    /// Up to this many vitamins of one kind add VitaminPercent each, so three give 15%.
    /// </summary>
    public const int MaxPerVitamin = 3;
    /// <summary>
    /// Vitamins past MaxPerVitamin add 1% each until the total reaches OverflowCapPercent.
    /// </summary>
    public const int OverflowPercent = 1;
    public const int OverflowCapPercent = 30;
    /// Past the first cap, 0.5% a vitamin up to the second cap.
    public const double LateOverflowPercent = 0.5;
    public const int SecondOverflowCapPercent = 100;
    /// Past that, 0.1% a vitamin.
    public const double VeryLateOverflowPercent = 0.1;
    // The same rates and caps in tenths of a percent, so the sums stay integers.
    private const int VitaminPercentTenths = VitaminPercent * 10;
    private const int OverflowPercentTenths = OverflowPercent * 10;
    /// <summary>
    /// Adding 0.5 before truncating rounds the double to the nearest tenth, so 0.5% becomes 5
    /// tenths rather than risking 4.
    /// </summary>
    private const int LateOverflowPercentTenths = (int)(LateOverflowPercent * 10 + 0.5);
    private const int VeryLateOverflowPercentTenths = (int)(VeryLateOverflowPercent * 10 + 0.5);
    private const int OverflowCapTenths = OverflowCapPercent * 10;
    private const int SecondOverflowCapTenths = SecondOverflowCapPercent * 10;
    /// <summary>The most sixths of its bar a move can cast sooner: half the bar.</summary>
    public const int MaxCastCut = 3;
    /// What buying one costs. Carbos more than the rest.
    public const int VitaminPrice = 12;
    public const int CarbosPrice = 24;
    public const int EtherPrice = 18;
    public const int MaxEtherPrice = 30;
    /// <summary>How often a shelf's second slot holds a vitamin instead of the usual pick.</summary>
    public const int ShopBoostChancePercent = 20;
    /// <summary>What a Rare Candy is called wherever a name stands for it.</summary>
    public const string RareCandyName = "Rare Candy";
    public const string RareCandyText = "Raises a monster by one level.";
    /// <summary>What selling one is worth.</summary>
    public const int RareCandySellPrice = 2;

    /// <summary>How far `count` of one vitamin raises its stat, as a percent. Summed
    /// in tenths of a percent so every tier's step is exact.</summary>
    public static double TotalPercent(int count)
    {
        // Counts of zero or below clamp to no gain; the first three vitamins give 50 tenths each.
        var tenths = VitaminPercentTenths * Math.Clamp(count, 0, MaxPerVitamin);
        var remaining = Math.Max(count - MaxPerVitamin, 0);
        tenths = AddTierTenths(tenths, ref remaining, OverflowPercentTenths, OverflowCapTenths);
        tenths = AddTierTenths(tenths, ref remaining, LateOverflowPercentTenths, SecondOverflowCapTenths);
        // Whatever count is left past the second cap adds one tenth (0.1%) a vitamin, with no cap.
        tenths += remaining;
        // For example, 10 vitamins give 150 tenths, plus 7 at 10 tenths for 220 tenths, so 22%.
        return tenths / 10.0;
    }

    private static int AddTierTenths(int tenths, ref int remaining, int rateTenths, int capTenths)
    {
        if (remaining <= 0)
            return tenths;
        var room = capTenths - tenths;
        // The tier takes only whole steps that fit under its cap, and none once the total is
        // already at or past it.
        var atTier = room <= 0 ? 0 : room / rateTenths;
        var bought = Math.Min(remaining, atTier);
        tenths += rateTenths * bought;
        remaining -= bought;
        return tenths;
    }

    /// <summary>What a kind is worth in the shops.</summary>
    public static int Price(Vitamin kind) => kind == Vitamin.Carbos ? CarbosPrice : VitaminPrice;
    /// <summary>
    /// Every EtherKind other than Ether is priced as Max Ether.
    /// </summary>
    public static int Price(EtherKind kind) => kind == EtherKind.Ether ? EtherPrice : MaxEtherPrice;
    /// <summary>Half the price.</summary>
    public static int SellPrice(Vitamin kind) => Price(kind) / 2;
    public static int SellPrice(EtherKind kind) => Price(kind) / 2;
    /// <summary>How many sixths of its bar a move casts sooner: Ether's one, Max Ether's two.</summary>
    public static int Cut(EtherKind kind) => kind == EtherKind.Ether ? 1 : 2;

    /// <summary>
    /// Any kind not listed, Carbos included, falls to the last arm; the same holds in Stat and
    /// StatName.
    /// </summary>
    public static string Name(Vitamin kind) => kind switch
    {
        Vitamin.HpUp => "HP Up",
        Vitamin.Protein => "Protein",
        Vitamin.Iron => "Iron",
        Vitamin.Calcium => "Calcium",
        Vitamin.Zinc => "Zinc",
        _ => "Carbos",
    };
    public static string Name(EtherKind kind) => kind == EtherKind.Ether ? "Ether" : "Max Ether";
    public static AmuletStat Stat(Vitamin kind) => kind switch
    {
        Vitamin.HpUp => AmuletStat.Hp,
        Vitamin.Protein => AmuletStat.Attack,
        Vitamin.Iron => AmuletStat.Defense,
        Vitamin.Calcium => AmuletStat.SpecialAttack,
        Vitamin.Zinc => AmuletStat.SpecialDefense,
        _ => AmuletStat.AttackSpeed,
    };
    /// <summary>The name of the stat a vitamin raises, as a shelf shows it.</summary>
    public static string StatName(Vitamin kind) => kind switch
    {
        Vitamin.HpUp => "HP",
        Vitamin.Protein => "Attack",
        Vitamin.Iron => "Defense",
        Vitamin.Calcium => "Sp. Atk",
        Vitamin.Zinc => "Sp. Def",
        _ => "Attack speed",
    };

    public static string Text(Vitamin kind) =>
        $"Raises one monster's {StatName(kind)} by {VitaminPercent}%, up to {MaxPerVitamin} per monster, then by {OverflowPercent}% each up to {OverflowCapPercent}%, then by {LateOverflowPercent}% each up to {SecondOverflowCapPercent}%, then by {VeryLateOverflowPercent}% each.";

    public static string Text(EtherKind kind) =>
        $"One move casts {Sixths(Cut(kind))} of the bar sooner. Never below half the bar.";

    /// <summary>How much energy a cut takes off a bar of `energyMax`: `cut` sixths of it, at most half.</summary>
    public static int CastEnergyCut(int energyMax, int cut) =>
        energyMax * Math.Clamp(cut, 0, MaxCastCut) / 6;

    /// <summary>How far a cut move's bar gets along before it casts, in sixths of the bar.</summary>
    public static string CastPoint(int cut) => Sixths(6 - Math.Clamp(cut, 0, MaxCastCut));

    /// <summary>A count of sixths of the move bar, written as a fraction.</summary>
    private static string Sixths(int sixths) => sixths switch
    {
        6 => "1",
        3 => "1/2",
        2 or 4 => $"{sixths / 2}/3",
        _ => $"{sixths}/6",
    };

    /// <summary>One boost found on the board at a square and tick: a vitamin or an
    /// ether, by RollKind's odds.</summary>
    public static Run.BoardItem Draw(DeterministicRandom rng, Hex at, int tick)
    {
        // The ether value is only meaningful when no vitamin was rolled.
        var kind = RollKind(rng, out var ether);
        return kind is { } vitamin
            ? new Run.VitaminItem(at, tick, vitamin)
            : new Run.EtherItem(at, tick, ether);
    }

    /// <summary>One item a shelf sells, with its price, by the same odds as Draw.</summary>
    public static (Run.ItemOffer Item, int Price) Offer(DeterministicRandom rng)
    {
        var kind = RollKind(rng, out var ether);
        return kind is { } vitamin
            ? (new Run.VitaminOffer(vitamin), Price(vitamin))
            : (new Run.EtherOffer(ether), Price(ether));
    }

    /// <summary>One roll: a vitamin 70 times in 100, each kind alike; otherwise
    /// Ether 22 times and Max Ether 8.</summary>
    private static Vitamin? RollKind(DeterministicRandom rng, out EtherKind ether)
    {
        var roll = rng.NextInt(100);
        if (roll < 70)
        {
            // The out value must be set on this path too, even though callers ignore it when a
            // vitamin comes back.
            ether = EtherKind.Ether;
            // This casts 0..5 straight to Vitamin, so it relies on the enum's six kinds holding
            // the values 0 to 5.
            return (Vitamin)rng.NextInt(6);
        }
        // Rolls 70 to 91 give Ether (22 in 100), and 92 to 99 give Max Ether (8 in 100).
        ether = roll < 92 ? EtherKind.Ether : EtherKind.Max;
        return null;
    }

}
