using System;
using System.Globalization;

namespace MonsterChess.Meta.Updates;

/// <summary>Release versions versus the running build. Any suffix makes a version unparseable, and an unparseable
/// version is never newer, so a broken tag can never begin a downgrade loop.</summary>
public static class ReleaseVersion
{
    /// <returns>The numeric parts of a dotted version such as MAJOR.MINOR.PATCH, or null.</returns>
    public static int[]? Parse(string? text)
    {
        // NumberStyles.None rejects signs, spaces and suffixes, so "1.2.3-beta" and "1..2" both
        // fail.
        if (string.IsNullOrEmpty(text)) return null;
        string[] parts = text.Split('.');
        var numbers = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i])) return null;
        return numbers;
    }

    /// <returns>Whether the candidate is strictly newer than the current build - unparseable never is, so a broken tag can never downgrade.</returns>
    public static bool IsNewer(string? candidate, string current)
    {
        int[]? a = Parse(candidate), b = Parse(current);
        if (a is null || b is null) return false;
        // Missing parts count as zero, so "1.2" equals "1.2.0" and is not newer than it.
        for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
            if (x != y) return x > y;
        }
        // Equal versions are not newer, so reinstalling the same release never starts an update.
        return false;
    }
}
