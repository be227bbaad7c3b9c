using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Boosts;

/// <summary>A move that casts `Cut` sixths of its bar sooner (docs/features/07-boosts.md),
/// never by more than MaxCastCut in all. It wraps the move rather than changing it, so
/// everything else about the move is the inner one's.</summary>
public sealed class CastCutMove(IBehaviour inner, int cut) : IBehaviour
{
    public IBehaviour Inner { get; } = inner;
    public int Cut { get; } = cut;

    public string Id => Inner.Id;
    public int? Range => Inner.Range;
    public int RestBars => Inner.RestBars;
    /// <summary>
    /// Cuts sum with any cut the inner move already has, then cap at MaxCastCut, so wrapping the
    /// same move twice still never passes half the bar.
    /// </summary>
    public int CastCutSixths => Math.Min(BoostRules.MaxCastCut, Inner.CastCutSixths + Cut);
    public int ChargeTicks => Inner.ChargeTicks;
    public int Hits => Inner.Hits;
    /// <summary>
    /// Everything except the cast cut is forwarded to the inner move unchanged.
    /// </summary>
    public void Invoke(SpellContext context) => Inner.Invoke(context);
    public bool Walks => Inner.Walks;
    public bool NeedsLine => Inner.NeedsLine;
    public void Strike(SpellContext context, IReadOnlyList<Unit> victims) => Inner.Strike(context, victims);
    public bool CanMiss => Inner.CanMiss;
    public ElementType? DamageType => Inner.DamageType;
}
