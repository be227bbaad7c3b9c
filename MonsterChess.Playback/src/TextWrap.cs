namespace MonsterChess.Playback;

/// <summary>Greedy word wrap by measured width, for the result text. No hyphenation, so words
/// keep their spaces; existing line breaks are kept as they are.</summary>
public static class TextWrap
{
    public static string Wrap(string text, Func<string, float> width, float maxWidth)
        => string.Join('\n', text.Split('\n').Select(line => WrapLine(line, width, maxWidth)));

    private static string WrapLine(string line, Func<string, float> width, float maxWidth)
    {
        // A line that already fits is returned untouched, spaces and all.
        if (width(line) <= maxWidth) return line;

        List<string> lines = [];
        var current = string.Empty;

        foreach (var word in line.Split(' '))
        {
            // Splitting on single spaces leaves empty words for runs of spaces, so those spaces
            // survive inside a line.
            var candidate = current.Length == 0 ? word : current + ' ' + word;

            // A word that fits no line alone goes over on its own rather than looping.
            if (current.Length > 0 && width(candidate) > maxWidth) { lines.Add(current); current = word; }
            else current = candidate;
        }

        // The last line is always added, even when it is empty.
        lines.Add(current);
        return string.Join('\n', lines);
    }
}
