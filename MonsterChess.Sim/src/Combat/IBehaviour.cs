using MonsterChess.Sim.Types;

namespace MonsterChess.Sim.Combat;

/// <summary>
/// What a MOVE does. Range, rest and cooldown are asked of the behaviour itself.
/// </summary>
public interface IBehaviour
{
    string Id { get; }

    /// <summary>
    /// Runs the move's effect for one cast.
    /// </summary>
    void Invoke(SpellContext context);

    /// <summary>
    /// The farthest distance at which a target counts in range; null places no limit.
    /// </summary>
    int? Range => null;

    /// <summary>
    /// The beats the caster rests after the cast.
    /// </summary>
    int RestBars => 0;

    /// <summary>
    /// Defaults to no cut.
    /// </summary>
    int CastCutSixths => 0;

    /// <summary>
    /// The ticks the move charges.
    /// </summary>
    int ChargeTicks => 0;

    /// <summary>
    /// The number of hits for one cast; one by default.
    /// </summary>
    int Hits => 1;

    /// <summary>
    /// Whether the cast travels along a line between caster and target.
    /// </summary>
    bool Walks => false;

    /// <summary>
    /// Whether the cast needs a straight line to its target; by default the same as Walks.
    /// </summary>
    bool NeedsLine => Walks;

    /// <summary>
    /// What the spell does to the victims a strike reached.
    /// </summary>
    void Strike(SpellContext context, IReadOnlyList<Units.Unit> victims) { }

    /// <summary>
    /// By default a cast can miss.
    /// </summary>
    bool CanMiss => true;

    /// <summary>
    /// The element the damage comes in, or null for none.
    /// </summary>
    ElementType? DamageType => null;
}
