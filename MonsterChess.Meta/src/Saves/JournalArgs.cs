using System.Globalization;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Saves;

/// <summary>
/// The codec for the arguments of the <see cref="Event"/>s a <see cref="GameJournal"/> carries. An argument is
/// <c>null</c>, an <see cref="int"/>, a <see cref="bool"/>, a string, an <see cref="System.Enum"/>, a <see cref="Cell"/>,
/// a hex (board coordinates) or a <see cref="Location"/>. Enum names are the C# identifier names, so a run reads (and a
/// save file prints, via <see cref="JournalSave.Format"/>) in the client's own vocabulary. Pure, no I/O.
/// </summary>
public static class JournalArgs
{
    /// <summary>
    /// Strings are always written with a leading "'", so a string "~" becomes "'~" and never
    /// collides with this null token.
    /// </summary>
    private const string Null = "~";

    /// <summary>Encodes an argument: null is "~", an int its digits, a bool "true"/"false", a string itself after a "'".</summary>
    public static string Encode(object? value) => value switch
    {
        null => Null,
        int i => i.ToString(CultureInfo.InvariantCulture),
        bool b => b ? "true" : "false",
        string s => "'" + s,
        Enum e => e.ToString(),
        Cell c => $"{Int(c.Column)},{Int(c.Row)}",
        Hex h => $"{Int(h.Q)},{Int(h.R)}",
        BoardLocation cell => "board:" + Encode(cell.Cell),
        BenchLocation slot => "bench:" + Int(slot.Slot),
        _ => throw new ArgumentException("A journal can't hold a " + value.GetType().Name + ".", nameof(value)),
    };

    /// <summary>An <see cref="int"/>, parsed the way it was written.</summary>
    public static int Int(string s) => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);

    /// <summary>A <see cref="bool"/>, parsed the way it was written.</summary>
    public static bool Bool(string s) => s switch
    {
        "true" => true,
        "false" => false,
        _ => throw new FormatException(s + " is not a bool."),
    };

    /// <summary>A string, with the "'" it was encoded with removed; "~" (the null it stands for) is null itself.</summary>
    public static string? Str(string s) => s == Null ? null : s[1..];

    /// <summary>An enum value by its exact name.</summary>
    public static T Enum<T>(string s) where T : struct, Enum =>
        System.Enum.GetNames<T>().Contains(s, StringComparer.Ordinal) ? System.Enum.Parse<T>(s) : throw new FormatException(s + " is not a " + typeof(T).Name + ".");

    /// <summary>The two ints an <c>x,y</c> value was made of, split the way <see cref="Encode(object)"/> wrote them.</summary>
    private static T Pair<T>(string s, Func<int, int, T> make)
    {
        // Int accepts a leading sign, so a negative coordinate such as "-3,4" still splits into
        // "-3" and "4".
        var parts = s.Split(',');

        // Only the first two parts are read, matching the two coordinates Encode writes.
        return make(Int(parts[0]), Int(parts[1]));
    }

    /// <summary>A <see cref="Cell"/>, written by the API, a save file and the client's <c>with</c> block alike.</summary>
    public static Cell Cell(string s) => Pair(s, (a, b) => new Cell(a, b));

    /// <summary>A <see cref="Hex"/>, a pair of axial coordinates.</summary>
    public static Hex Hex(string s) => Pair(s, (a, b) => new Hex(a, b));

    /// <summary>A <see cref="Location"/>, written here and in a save file alike, so a run reads once this codec does.</summary>
    public static Location Location(string s) => s.StartsWith("board:", StringComparison.Ordinal)
        ? new BoardLocation(Cell(s["board:".Length..]))
        : new BenchLocation(Int(s["bench:".Length..]));

    /// <summary>One coordinate, written the way a <c>with</c> block reads it.</summary>
    private static string Int(int i) => i.ToString(CultureInfo.InvariantCulture);
}
