using MonsterChess.Sim;
using MonsterChess.Sim.Battle;

namespace MonsterChess.Meta.Run;

// What a weather does, written once for the screens that show it: a short line
// for battle, and the rule that decides damage for the team screen. Multipliers
// are spelled to one decimal.
public static class WeatherText
{
    /// <summary>
    /// 6/5 reads as "1.2", and Cut's 4/5 reads as "0.8".
    /// </summary>
    private static string Boost => OneDecimal(SimConstants.WeatherBoostNumerator, SimConstants.WeatherDenominator);
    private static string Cut => OneDecimal(SimConstants.WeatherCutNumerator, SimConstants.WeatherDenominator);
    // In tenths of a percent: 5 reads as 0.5.
    private static string Chip => TrimmedTenth(SimConstants.WeatherChipPerMille);

    /// <summary>
    /// The tenths digit is truncated, not rounded, so 7/6 reads "1.1". Only non-negative inputs
    /// give a sensible string.
    /// </summary>
    private static string OneDecimal(int numerator, int denominator)
    {
        var whole = numerator / denominator;
        var tenths = (numerator % denominator * 10) / denominator;
        return whole.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + tenths.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A whole number drops its ".0", so 10 reads "1" and 15 reads "1.5".
    /// </summary>
    private static string TrimmedTenth(int perMille)
    {
        var whole = perMille / 10;
        var tenths = perMille % 10;
        return tenths == 0 ? whole.ToString(System.Globalization.CultureInfo.InvariantCulture) : whole.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + tenths.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// This is the enum member's name, so renaming a member changes the text shown.
    /// </summary>
    public static string Name(Weather weather) => weather.ToString();

    // Battle screen.
    public static string Short(Weather weather) => weather switch
    {
        Weather.Rain => "Rain: Water moves stronger, Fire moves weaker",
        Weather.Sun => "Sun: Fire moves stronger, Water moves weaker",
        Weather.Sandstorm => "Sandstorm: wears down all but Rock, Ground and Steel",
        Weather.Snow => "Snow: wears down all but Ice",
        _ => ""
    };

    // Team screen. What actually decides damage.
    public static string Rule(Weather weather) => weather switch
    {
        Weather.Rain => "Rain: Water x" + Boost + ", Fire x" + Cut,
        Weather.Sun => "Sun: Fire x" + Boost + ", Water x" + Cut,
        Weather.Sandstorm => "Sandstorm: all but Rock, Ground and Steel lose " + Chip + "% HP a second; Rock takes less special damage",
        Weather.Snow => "Snow: all but Ice lose " + Chip + "% HP a second; Ice takes less physical damage",
        _ => "Clear"
    };
}
