using MonsterChess.Meta.Run;

namespace MonsterChess.Meta.Modes.Capture;

/// <summary>The capture mode's numbers, kept apart so the playbook and the run read one source.</summary>
public static class CaptureRules
{
    /// <summary>
    /// A boss's chance is a quarter of its wild chance, still floored at 1 permille.
    /// </summary>
    public const int BossChanceDivisor = 4;
    public const int LuredChanceDivisor = 2;

    /// <summary>
    /// A shiny catch keeps an eighth of the chance; ShinyPokeChancePermille floors it at 1
    /// permille.
    /// </summary>
    public const int ShinyChanceDivisor = 8;

    /// <summary>Level scale: <c>484 / (484 + (level - 1)^2)</c>, in permille.</summary>
    public const int LevelFactorKnee = 22;

    /// <summary>
    /// The 1% floor PokeChancePermille applies after the stage halving and the level scale.
    /// </summary>
    public const int MinCaptureChancePermille = 10;

    /// <summary>The most balls that stack on one enemy.</summary>
    public const int MaxBallsPerEnemy = 5;

    /// <summary>The catch chance, in percent, a stack must reach for the sell price.</summary>
    public const int SellStackCatchPercent = 50;

    public const int PotionPrice = 6;

    /// <summary>The Poké Ball's weight, in percent, in the shop's ball draw of act 2.</summary>
    public const int ShopBallChancePercent = 60;

    /// <summary>The Poké Balls every run begins with.</summary>
    public const int StarterBalls = 5;

    public const int DepositUnlockCatches = 10;

    public const int DepositMythicalUnlockCatches = 3;

    public const int DepositCatchesPerLevel = 5;

    public const int DepositShinyUnlockCatches = 3;

    public const int DepositSlots = 8;

    public const int DepositStartersMin = 2;

    /// <summary>
    /// A base chance below 8 permille would divide to 0, so the result is raised to 1.
    /// </summary>
    public static int ShinyPokeChancePermille(int permille) => Math.Max(1, permille / ShinyChanceDivisor);

    /// <summary>
    /// A Giant's chance divisor, in hundredths: 3.00 up to act 10, falling 0.05 an act to 2.00 from act 30 on.
    /// </summary>
    public static int GiantDivisorHundredths(int act) => Math.Clamp(300 - 5 * (act - 10), 200, 300);

    /// <summary>One catch's full chance, sizes and boss included, in permille.</summary>
    public static int SizedPokeChancePermille(int permille, bool boss, GiantSize giant, int act) => Math.Max(1, boss
        ? permille / BossChanceDivisor
        : giant == GiantSize.None ? permille : permille * 100 / GiantDivisorHundredths(act));

    /// <summary>A catch's size: a caught boss comes out Giant, save Ditto; any other catch keeps its size.</summary>
    public static GiantSize CaughtSize(bool boss, int speciesId, GiantSize giant) =>
        boss ? speciesId == EncounterGenerator.Ditto ? GiantSize.None : GiantSize.Big : giant;

    /// <summary>
    /// The catch chance of a tier's base form, in permille: 40.0% for tiers 1 and 2, 24.0% for 3 and 4, 12.0% for
    /// 5 and 6 and 2.3% above.
    /// </summary>
    public static int CaptureTierBasePermille(int tier) => tier switch
    {
        <= 2 => 400,
        <= 4 => 240,
        <= 6 => 120,
        _ => 23
    };

    /// <summary>
    /// The level scale, in permille: 1000 at level 1, 856 at 10, 572 at 20, 365 at 30.
    /// </summary>
    public static int LevelFactorPermille(int level)
    {
        // 22² = 484, so level 23 keeps 484 / (484 + 484) = 500 permille, half the level-1 chance.
        var knee = LevelFactorKnee * LevelFactorKnee;
        // Levels of 1 or below count as 1, so they never raise the chance above 1000.
        var over = Math.Max(0, level - 1);
        return 1000 * knee / (knee + over * over);
    }

    /// <summary>
    /// A wild enemy's catch chance with its level applied, never below 1%: a level-1 base form is exactly its tier
    /// table's chance, a level-10 one keeps 85.6%, level 20 57.2% and level 30 36.5%.
    /// </summary>
    public static int PokeChancePermille(int tier, int stage, int level = 1) =>
        Math.Max(MinCaptureChancePermille, (CaptureTierBasePermille(tier) >> stage) * LevelFactorPermille(level) / 1000);

    /// <summary>
    /// A single ball as a one-ball stack: a Great Ball on a 400 permille form gives 1 - 0.6^1.5 ≈
    /// 535 permille.
    /// </summary>
    public static int CaptureChancePermille(int tier, int stage, BallKind kind = BallKind.Poke, int level = 1) =>
        StackChancePermille(PokeChancePermille(tier, stage, level), new[] { kind });

    /// <summary>A stack's chance to catch with one roll, each ball counting as its worth in Poké Balls, in permille.</summary>
    public static int StackChancePermille(int pokePermille, IEnumerable<BallKind> stack)
    {
        // Tries may be fractional, so 1.5 tries give the miss chance 0.6^1.5, not a whole extra
        // roll.
        var tries = stack.Sum(kind => BallWorthTenths(kind)) / 10d;
        var miss = Math.Pow(1 - pokePermille / 1000d, tries);
        // The 1e-9 nudge keeps exact results such as 1 - 0.6 from flooring one permille low
        // through rounding error.
        return Math.Min(1000, (int)Math.Floor((1 - miss) * 1000 + 1e-9));
    }

    /// <summary>A ball's shop price in gold: two gold per Poké Ball's worth.</summary>
    public static int BallPrice(BallKind kind) => BallWorthTenths(kind) / 5;

    /// <summary>
    /// Half the expected gold to catch the form: Poké Ball tries grow in halves until a stack
    /// catches at least half the time, capped at five Ultra Balls' 12.5 tries, then that stack's
    /// price is divided by its chance.
    /// </summary>
    public static int CatchSellPrice(int tier, int stage)
    {
        var perRoll = PokeChancePermille(tier, stage) / 1000.0;
        var stack = MaxBallsPerEnemy * BallWorthTenths(BallKind.Ultra) / 10.0;
        var balls = 1d;
        // With 400 permille one ball gives 40%, 1.5 give 53.5%, so the loop stops at 1.5; the cost
        // is 1.5 × 2 / 0.535 ≈ 5.6 gold and the sale 2 gold.
        while (balls < stack && 1 - Math.Pow(1 - perRoll, balls) < SellStackCatchPercent / 100.0)
        {
            balls += 0.5;
        }

        // A stack that reaches the cap below 50% still uses its own catch chance here, so rare
        // forms sell high rather than capping.
        var golds = balls * BallPrice(BallKind.Poke) / (1 - Math.Pow(1 - perRoll, balls));
        return (int)(golds / 2);
    }

    public static int BallSellPrice(BallKind kind) => BallPrice(kind) / 2;

    /// <summary>
    /// Worth in tenths of a Poké Ball; any kind not named, such as the Premier Ball, counts as 7.5,
    /// three Ultra Balls.
    /// </summary>
    public static int BallWorthTenths(BallKind kind) => kind switch
    {
        BallKind.Poke => 10,
        BallKind.Great => 15,
        BallKind.Ultra => 25,
        _ => 75
    };

    public static string BallName(BallKind kind) => kind switch
    {
        BallKind.Poke => "Poké Ball",
        BallKind.Great => "Great Ball",
        BallKind.Ultra => "Ultra Ball",
        _ => "Premier Ball"
    };

    /// <summary>
    /// Relies on the BallKind enum values starting at 0 in Poké, Great, Ultra order.
    /// </summary>
    public static int BallTier(BallKind kind) => (int)kind + 1;

    /// <summary>The weights, in percent, by which the shop draws Poké, Great and Ultra Balls in an act.</summary>
    public static IReadOnlyList<int> BallWeights(int act)
    {
        // Each row sums to 100; act 2 reads ShopBallChancePercent.
        return act switch
        {
            <= 1 => new[] { 75, 20, 5 },
            2 => new[] { ShopBallChancePercent, 30, 10 },
            3 => new[] { 50, 35, 15 },
            _ => new[] { 40, 40, 20 }
        };
    }

    /// <summary>One decimal place when needed: 390 reads 39%, 21 reads 2.1%.</summary>
    public static string Percent(int permille) => permille % 10 == 0 ? $"{permille / 10}%" : $"{permille / 10}.{permille % 10}%";
}

/// <summary>One deposited Pokémon: its species and whether it is shiny.</summary>
public readonly record struct DepositEntry(int SpeciesId, bool Shiny);
