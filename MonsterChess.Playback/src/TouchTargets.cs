namespace MonsterChess.Playback;

/// <summary>The touch-ui build flag and the hit tests for the play controller's buttons.
/// Renderers enlarge their touch targets when <see cref="Wanted"/> says so.</summary>
public static class TouchTargets
{
    /// <summary>The build flag's argument, shared by every host that forwards its arguments, so
    /// this is the one place the spelling lives.</summary>
    public const string Flag = "--touch-ui";

    /// <summary>True when the surface is mobile or the user passed <see cref="Flag"/>.</summary>
    public static bool Wanted(bool mobile, IEnumerable<string> userArgs) =>
        mobile || userArgs.Contains(Flag);

    /// <summary>True when the point lies in the circle of <paramref name="diameter"/> centred on
    /// the button's slot.</summary>
    public static bool InCircle(float width, float height, float diameter, float x, float y)
    {
        var dx = x - width / 2;
        var dy = y - height / 2;
        var r = diameter / 2;
        // Comparing squared distances avoids a square root; a point on the rim counts as inside.
        return dx * dx + dy * dy <= r * r;
    }

    /// <summary>True when the point lies in the hit area centred on the button's slot: on each
    /// axis the larger of the slot's own extent and <paramref name="side"/>.</summary>
    public static bool InSquare(float width, float height, float side, float x, float y)
        => Math.Abs(x - width / 2) <= Math.Max(width, side) / 2
            && Math.Abs(y - height / 2) <= Math.Max(height, side) / 2;
}
