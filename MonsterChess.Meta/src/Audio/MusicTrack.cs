namespace MonsterChess.Meta.Audio;

/// <summary>
/// A music track the game can request. The contract below the enum: each value has an exact,
/// chiptune-style name and the situation it scores. The audio content that plays
/// each one is swappable; the enum itself is the stable API the rest of the game leans on.
///
/// Tracks for the general scenes, six map-chapter themes, and the Victory/Defeat stingers.
/// </summary>
public enum MusicTrack
{
    /// <summary>
    /// Zero is the default for an unset MusicTrack, so an uninitialized value reads as None rather
    /// than as a real track. Chapter themes sit at 9 through 14 in chapter order, so chapter n is n
    /// + 8 (chapter 3 is 11).
    /// </summary>
    None = 0,

    /// <summary>The title / starter-select screen.</summary>
    Lobby = 1,

    /// <summary>The town between battles: the map, the shop, the picker.</summary>
    Town = 2,

    /// <summary>The arena intro, just before a fight begins.</summary>
    PreFight = 3,

    /// <summary>A wild encounter.</summary>
    WildBattle = 4,

    /// <summary>An elite or rival showdown.</summary>
    TrainerBattle = 5,

    /// <summary>A gym or chapter boss.</summary>
    BossBattle = 6,

    /// <summary>The chapter-resolving victory fanfare.</summary>
    Victory = 7,

    /// <summary>The run-ending defeat stinger.</summary>
    Defeat = 8,

    /// <summary>Chapter 1 overworld theme.</summary>
    MeadowRoad = 9,

    /// <summary>Chapter 2 overworld theme.</summary>
    OverTheFarHills = 10,

    /// <summary>Chapter 3 overworld theme.</summary>
    ShadowOfTheSummit = 11,

    /// <summary>Chapter 4 overworld theme.</summary>
    FirstFormation = 12,

    /// <summary>Chapter 5 overworld theme.</summary>
    TightenTheRanks = 13,

    /// <summary>Chapter 6 overworld theme.</summary>
    LastLineBeforeTheSummit = 14,
}
