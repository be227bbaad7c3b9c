namespace MonsterChess.Meta.Audio;

/// <summary>
/// A one-shot sound effect cue. Like <see cref="MusicTrack"/>, this enum is the stable API:
/// the sfx content behind it can be swapped freely without ever renaming a cue.
/// </summary>
public enum SfxCue
{
    // ---- Battle -----------------------------------------------------------------------------

    /// <summary>A normal hit landed.</summary>
    Hit = 0,

    /// <summary>The hit was resisted (damage multiplier below 1).</summary>
    HitResisted = 1,

    /// <summary>The hit was super effective (damage multiplier above 1).</summary>
    HitSuper = 2,

    /// <summary>The hit was fully blocked (damage multiplier of zero).</summary>
    HitBlocked = 3,

    /// <summary>A damaging status marker (burn, poison) ticked on a monster.</summary>
    StatusTick = 4,

    /// <summary>A status was applied.</summary>
    StatusApplied = 5,

    /// <summary>A monster fainted.</summary>
    Faint = 6,

    // ---- Cast burst, one per move type ------------------------------------------------------

    /// <summary>Cast burst for a Normal-type move.</summary>
    CastNormal = 7,

    /// <summary>Cast burst for a Fire-type move.</summary>
    CastFire = 8,

    /// <summary>Cast burst for a Water-type move.</summary>
    CastWater = 9,

    /// <summary>Cast burst for an Electric-type move.</summary>
    CastElectric = 10,

    /// <summary>Cast burst for a Grass-type move.</summary>
    CastGrass = 11,

    /// <summary>Cast burst for an Ice-type move.</summary>
    CastIce = 12,

    /// <summary>Cast burst for a Fighting-type move.</summary>
    CastFighting = 13,

    /// <summary>Cast burst for a Poison-type move.</summary>
    CastPoison = 14,

    /// <summary>Cast burst for a Ground-type move.</summary>
    CastGround = 15,

    /// <summary>Cast burst for a Flying-type move.</summary>
    CastFlying = 16,

    /// <summary>Cast burst for a Psychic-type move.</summary>
    CastPsychic = 17,

    /// <summary>Cast burst for a Bug-type move.</summary>
    CastBug = 18,

    /// <summary>Cast burst for a Rock-type move.</summary>
    CastRock = 19,

    /// <summary>Cast burst for a Ghost-type move.</summary>
    CastGhost = 20,

    /// <summary>Cast burst for a Dragon-type move.</summary>
    CastDragon = 21,

    /// <summary>Cast burst for a Steel-type move.</summary>
    CastSteel = 22,

    /// <summary>Cast burst for a Dark-type move.</summary>
    CastDark = 23,

    /// <summary>Cast burst for a Fairy-type move.</summary>
    CastFairy = 24,

    // ---- UI ---------------------------------------------------------------------------------

    /// <summary>A button or menu entry got a click.</summary>
    UiClick = 25,

    /// <summary>The cursor hovered something clickable.</summary>
    UiHover = 26,

    /// <summary>An action was refused (illegal placement, can't afford, and so on).</summary>
    Denied = 27,

    // ---- Economy ----------------------------------------------------------------------------

    /// <summary>A monster was picked up off the shelf.</summary>
    Pickup = 28,

    /// <summary>A monster was set down.</summary>
    Place = 29,

    /// <summary>A shop purchase.</summary>
    Buy = 30,

    /// <summary>A sale back to the shop.</summary>
    Sell = 31,

    /// <summary>The shop was rerolled.</summary>
    Reroll = 32,

    /// <summary>A crafted prize was collected.</summary>
    Collect = 33,

    // ---- Run moments ------------------------------------------------------------------------

    /// <summary>
    /// A monster evolved: a bright rising sparkle, distinct from the level-up
    /// fanfare so the moment reads as something special.
    /// </summary>
    Evolve = 34,

    /// <summary>
    /// A monster learned a move by leveling up: a short triumphant blare.
    /// </summary>
    Learn = 35,

    /// <summary>
    /// A monster gained levels off a battle: a soft "grow" sound.
    /// </summary>
    LevelUp = 36,

    /// <summary>
    /// Traveled to a destination (the fast-travel moment): a quick whoosh-and-chime ping.
    /// </summary>
    Travel = 37,

    /// <summary>
    /// Healed at a place (the heal moment): a soft restorative shimmer.
    /// </summary>
    Heal = 38,

    /// <summary>
    /// A move recast with another monster (the trade-a-move moment): a shimmering barter chime,
    /// distinct from the generic <see cref="Learn"/> fanfare so a trade moment sounds like
    /// cashing in a swap.
    /// </summary>
    Trade = 39,

    /// <summary>
    /// Chatted with an NPC (the talk moment): a friendly little blip-chime.
    /// </summary>
    NpcTalk = 40,

    // ---- Battle art -------------------------------------------------------------------------

    /// <summary>
    /// The transformation battle art: an electric sparkle layered with a morph glissando.
    /// </summary>
    Transform = 41,

    /// <summary>
    /// The nuke battle art: a low rumble underneath a bright ascending arpeggio.
    /// </summary>
    Thunder = 42,
}
