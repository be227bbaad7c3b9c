namespace MonsterChess.Game;

/// <summary>The UI's pixel fonts.</summary>
public static class UiFonts
{
    public enum Kind
    {
        /// <summary>Labels and card text.</summary>
        Small,
        /// <summary>Numbers and marks over the board.</summary>
        Value,
    }

    /// <summary>The font's pixel size: its line height.</summary>
    public static int SizeOf(Kind kind) => kind switch
    {
        Kind.Value => 32,
        _ => 16,
    };
}
