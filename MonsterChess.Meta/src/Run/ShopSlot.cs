namespace MonsterChess.Meta.Run;

/// <summary>
/// One item in a shop offer: the offer, its scaled price, and whether someone already bought it.
/// </summary>
public sealed class ShopSlot
{
    /// <summary>
    /// Only the shop builds slots, so a price is fixed once the slot exists.
    /// </summary>
    internal ShopSlot(Offer offer, int price)
    {
        Offer = offer;
        Price = price;
    }

    public Offer Offer { get; }

    /// <summary>The scaled price, including scaling.</summary>
    public int Price { get; }

    /// <summary>True once someone bought the item.</summary>
    public bool Sold { get; internal set; }
}
