using System.Globalization;
using MonsterChess.Content;

namespace MonsterChess.Meta.Upgrades;

public static class UpgradeText
{
    /// <summary>Human text of an effect - names the unit, and reads the starting level whole (lv 1, lv 2, ...).
    /// Vigor arrives as tenths of a percent, so it prints as a percentage.</summary>
    public static string Effect(UpgradeKind kind, int effect) => kind switch
    {
        UpgradeKind.Gold => $"+{effect} gold",
        UpgradeKind.Vigor => "+" + Percent(effect),
        UpgradeKind.Tutor => $"lv {effect}",
        UpgradeKind.Backpack or UpgradeKind.Socket => $"{effect} slot{(effect == 1 ? "" : "s")}",
        UpgradeKind.Interest => $"+{effect}",
        _ => effect.ToString(CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// 15 tenths prints "1.5%" and 20 prints "2%". A negative input would also give a negative
    /// fraction.
    /// </summary>
    static string Percent(int tenths)
    {
        (int whole, int fraction) = System.Math.DivRem(tenths, 10);
        return fraction == 0 ? $"{whole}%" : $"{whole}.{fraction}%";
    }
}
