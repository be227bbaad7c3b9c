namespace MonsterChess.Game;

/// <summary>Card styles and star strings by tier.</summary>
public static class TierStyle
{
    /// <summary>The card style of a monster of a shop band.</summary>
    public static string BandCard(int band) => $"CardBand{band}";

    /// <summary>The card style of an item of a tier.</summary>
    public static string Card(int tier) => $"CardTier{tier}";

    /// <summary>One star per tier.</summary>
    public static string Stars(int tier) => new('★', tier);
}
