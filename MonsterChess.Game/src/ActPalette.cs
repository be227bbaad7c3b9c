using Godot;

namespace MonsterChess.Game;

/// <summary>The shape of a dust pixel: tall and fat, or square and crisp.</summary>
public enum PixelGrain { Fat, Crisp }

/// <summary>
/// An act's dust: the colours kicked-up specks take, their grain, and whether they drift down slowly (light
/// flakes) instead of falling back.
/// </summary>
public sealed record ActPalette(bool KicksDrift, Color[] Kick, PixelGrain Grain)
{
    private static readonly ActPalette[] Acts =
    [
        // Act 1, the cozy meadow: earth-brown dust, fat grains.
        new(false, [new("8a6a48"), new("a8885c"), new("c8a878")], PixelGrain.Fat),
        // Act 2, the cute shore: pale sand, crisp grains.
        new(false, [new("e8d8a8"), new("f8e8c0"), new("d8c090")], PixelGrain.Crisp),
        // Act 3, the snowfield: flakes that drift.
        new(true, [new("f8f8f8"), new("d8e8f8"), new("b8c8e0")], PixelGrain.Crisp),
    ];

    /// <summary>The palette of an act; the run is endless, so acts past the third take the palettes round again.</summary>
    public static ActPalette For(int act) => Acts[(Math.Max(act, 1) - 1) % Acts.Length];
}
