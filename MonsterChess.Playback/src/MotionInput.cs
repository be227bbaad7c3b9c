using MonsterChess.Sim.Units;

namespace MonsterChess.Playback;

/// <summary>
/// What a monster's pose is worked out from: its motion this frame, its body style, its own phase
/// seed, the art clock in seconds, whether it is stunned, its status and its heading.
/// </summary>
public readonly record struct MotionInput(
    UnitMotion Motion,
    BodyStyle Style,
    int Seed,
    double Seconds,
    bool Stunned,
    StatusCondition Status,
    BoardPoint Heading);
