/*
 * Models inventory items as sealed record cases nested under one abstract base; each case holds
 * only the data its kind needs and compares by value.
 */
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Sim.Types;

namespace MonsterChess.Game;

public abstract record InventoryItem
{
    public sealed record Tm(string Id) : InventoryItem;

    public sealed record Stone(ElementType Type) : InventoryItem;

    /// <summary>
    /// Carries no data, so any two Potion instances compare equal, as do any two RareCandy
    /// instances.
    /// </summary>
    public sealed record Potion : InventoryItem;

    public sealed record Ball(BallKind Kind) : InventoryItem;

    public sealed record VitaminBottle(Vitamin Kind) : InventoryItem;

    public sealed record EtherBottle(EtherKind Kind) : InventoryItem;

    public sealed record RareCandy : InventoryItem;
}
