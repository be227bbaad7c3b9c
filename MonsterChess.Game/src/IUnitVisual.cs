using Godot;
using MonsterChess.Playback;
using MonsterChess.Sim.Units;

namespace MonsterChess.Game;

/// <summary>What a <see cref="UnitView"/> drives its "Visual" child through.</summary>
public interface IUnitVisual
{
    /// <summary>Builds the figure for a species: its sheet, its colours, the way it faces, how its body moves and its phase seed.</summary>
    void Configure(int dexId, Color primary, Color? secondary, string name, Facing facing, BodyStyle style, int seed);

    /// <summary>The unit moved <paramref name="distance"/> pixels along <paramref name="heading"/>; 0 is a snap, not a walk.</summary>
    void Moved(Vector2 heading, float distance);

    /// <summary>This frame's motion and state, which the pose is worked out from.</summary>
    void Pose(UnitMotion motion, StatusCondition status, bool stunned);

    /// <summary>Washes the figure toward <paramref name="colour"/> by <paramref name="power"/> (0 none, 1 full).</summary>
    void Wash(Color colour, float power);
}
