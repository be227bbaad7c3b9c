using MonsterChess.Content;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta;

/// <summary>
/// All the tunable numbers of leveling and evolution in a seam every variant
/// can retune without touching the engine. Everything is per-variant by design:
/// only the evolution <i>structure</i> (<see cref="MonsterChess.Content.Species"/>'s
/// paths) is shared.
/// </summary>
public class Progression
{
    /// <summary>XP every monster that fought earns, win or lose.</summary>
    public virtual int XpPerBattle => 2;
    /// <summary>Extra XP for the winning side.</summary>
    public virtual int XpWinBonus => 1;
    /// <summary>What a regular win is worth on the board.</summary>
    public int XpPerWin => XpPerBattle + XpWinBonus;
    /// <summary>Extra win XP from an elite or a Mimic (which plays as one).</summary>
    public virtual int EliteXpWinBonus => 3;
    /// <summary>What every bench monster earns when an elite or a Mimic falls.</summary>
    public virtual int EliteBenchXpOnWin => 10;
    /// <summary>What off-board monsters earn per battle.</summary>
    public virtual int BenchXpPerBattle => 1;
    /// <summary>Bench monsters below the board's average level catch up faster.</summary>
    public virtual int BenchCatchUpXp => 2;
    /// <summary>
    /// Progression is a base class of virtual numbers; a variant subclasses it and overrides what
    /// it retunes.
    /// </summary>
    public virtual int CatchXp => 3;
    public virtual int DayCareXp => 10;
    /// <summary>The bench slot whose monster earns XP as if it had fought, win or lose.</summary>
    public virtual int TrainingSlot => 0;

    /// <summary>What a benched monster earns — for <b>loss</b> too. An elite (or a Mimic) win gives the whole bench the elite bench bonus.</summary>
    public int BenchXp(int slot, int level, int boardAverage, bool won, bool elite)
    {
        // The training slot earns what a fighter would, but an elite or Mimic win raises it to at
        // least the elite bench bonus, e.g. max(5, 10) = 10.
        if (slot == TrainingSlot)
        {
            var xp = XpPerBattle + (won ? elite ? EliteXpWinBonus : XpWinBonus : 0);
            return won && elite ? Math.Max(xp, EliteBenchXpOnWin) : xp;
        }
        if (won && elite)
        {
            return EliteBenchXpOnWin;
        }
        // Catch-up applies only strictly below the average, so a monster at the average gets the
        // base bench XP.
        return level < boardAverage ? BenchCatchUpXp : BenchXpPerBattle;
    }

    /// <summary>XP to climb from <paramref name="level"/> to the next.</summary>
    public virtual int XpToNext(int level) => level + 2;

    /// <summary>Total XP from level 1 to <paramref name="level"/>.</summary>
    public int XpToReach(int level)
    {
        var total = 0;
        // Level 1 or below needs 0 XP; with defaults reaching level 4 costs 3 + 4 + 5 = 12.
        for (var l = 1; l < level; l++)
        {
            var step = XpToNext(l);
            // A step below 1 would let LevelForXp loop forever, so overrides returning it are
            // rejected here.
            ArgumentOutOfRangeException.ThrowIfLessThan(step, 1, nameof(step));
            total += step;
        }
        return total;
    }

    public int LevelForXp(int totalXp)
    {
        var level = 1;
        // Recomputes the total each pass, so cost grows with the level; negative XP still yields
        // level 1.
        while (XpToReach(level + 1) <= totalXp)
        {
            level++;
        }
        return level;
    }

    public virtual int XpPrice => 4;
    /// <summary>What a purchase grants.</summary>
    public virtual int XpPerPurchase => 3;

    /// <summary>How many levels make one step of the resale price's level top-up.</summary>
    public virtual int SellLevelStep => 5;
    public virtual int SellGoldPerLevelStep => 2;

    /// <summary>Selling is deliberately below buying: roughly half the price, topped up by level.</summary>
    public virtual int SellPrice(int tier, int stage, int level) =>
        RunRules.MonsterPrice(tier) / 2 + SellGoldPerLevelStep * (level / SellLevelStep);
    /// <summary>
    /// Selling a TM always yields one gold less than the seller value for the same tier.
    /// </summary>
    public virtual int TmSellPrice(int tier) => SellerTmSellPrice(tier) - 1;
    public virtual int SellerTmSellPrice(int tier) => RunRules.TmPrice(tier) / 2;
    /// <summary>
    /// Roughly a third of the stone price, rounded down, e.g. 10 sells for 3.
    /// </summary>
    public virtual int StoneSellPrice(ElementType type) => RunRules.StonePrice(type) * 33 / 100;
    public virtual int SellerStoneSellPrice(ElementType type) => RunRules.StonePrice(type) / 2;
    public virtual int PotionSellPrice => 3;

    /// <summary>What one more bench slot costs.</summary>
    public virtual int BenchSlotPrice => 500;

    /// <summary>The level gate and stone count of one evolution step. Retunable by variant — the default costs what the step declares it should, so data-driven paths need no override.</summary>
    public virtual (int Level, int StoneCount) EvolutionCost(Species from, EvolutionStep step) =>
        (step.RequiresLevel, step.StoneCount);

    public static Progression Standard { get; } = new();
}
