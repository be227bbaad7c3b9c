using Godot;

namespace MonsterChess.Game;

/// <summary>The UI's colours.</summary>
public static class UiPalette
{
    public static readonly Color White = new("f8f8f8");
    /// <summary>Outlines, backings and shadows.</summary>
    public static readonly Color Ink = new("181820");
    public static readonly Color GoldLight = new("f8e078");
    public static readonly Color Red = new("e04038");
    /// <summary>The player's HP fill.</summary>
    public static readonly Color HpLight = new("70e070");
    /// <summary>The chip of HP just lost.</summary>
    public static readonly Color Amber = new("f8a830");
    /// <summary>The ward over the HP.</summary>
    public static readonly Color Shield = new("c8e8f8");
    /// <summary>The energy meter.</summary>
    public static readonly Color Energy = new("58a0f0");
}
