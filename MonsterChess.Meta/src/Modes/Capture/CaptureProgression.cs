namespace MonsterChess.Meta.Modes.Capture;

/// <summary>The mode's sell price: the form's catch chance sets what it sells for.</summary>
internal sealed class CaptureProgression : Progression
{
    /// <summary>
    /// Catch-based sell price plus a step bonus; level / SellLevelStep is integer division, so gold
    /// rises only at whole steps.
    /// </summary>
    public override int SellPrice(int tier, int stage, int level) =>
        CaptureRules.CatchSellPrice(tier, stage) + SellGoldPerLevelStep * (level / SellLevelStep);
}
