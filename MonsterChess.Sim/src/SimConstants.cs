namespace MonsterChess.Sim;

/// <summary>
/// Load-bearing simulation constants.
/// Gameplay fine-tuning belongs in data or config, not here.
/// </summary>
public static class SimConstants
{
    // Clock, battle length and sudden-death collapse
    public const int TicksPerSecond = 30;
    /// <summary>
    /// 2700 ticks at 30 per second is a 90-second battle; Sudden Death strikes begin at this tick
    /// (there is no timeout).
    /// </summary>
    public const int MaxTicks = 2700;
    /// <summary>
    /// 30 seconds is 900 ticks, one third of the maximum battle length.
    /// </summary>
    public const int SuddenDeathCollapseDelaySeconds = 30;
    public const int SuddenDeathCollapsePercent = 10;

    // Transform move
    public const string TransformSpellId = "transform";
    /// <summary>
    /// 36 ticks is 1.2 seconds at 30 ticks per second.
    /// </summary>
    public const int TransformTicks = 36;

    // Damage roll range, attack interval floor, energy per hit floor
    public const int MinDamageRollPercent = 85;
    /// <summary>
    /// Rolls span 85 to 100 percent, so 200 base damage lands between 170 and 200.
    /// </summary>
    public const int MaxDamageRollPercent = 100;
    public const int MinAttackInterval = 12;
    public const int MinEnergyPerHit = 1;

    // Re. DotPulseInterval: pulse interval for damage over time.
    public const int DotPulseInterval = 15;

    // Stuck retarget delay
    public const int StuckTicksBeforeRetarget = 30;

    // Buff/debuff ceilings and default duration
    public const int MaxBuffPercent = 100;
    /// <summary>
    /// Debuffs cap at half the ceiling buffs reach.
    /// </summary>
    public const int MaxDebuffPercent = 50;
    public const int DefaultBuffTicks = 240;

    // Status effect durations in ticks
    public const int BurnTicks = 180;
    /// <summary>
    /// 180 ticks at a 30-tick interval gives six pulses of max/16, 6/16 of max HP in all.
    /// </summary>
    public const int PoisonTicks = 180;
    public const int ParalysisTicks = 150;
    public const int SleepTicks = 90;
    public const int ConfusionTicks = 120;
    public const int SlowTicks = 90;
    public const int StatusDamageInterval = 30;

    // Burn and poison damage as max HP / 16; burn attack percent
    public const int BurnDamageDivisor = 16;
    /// <summary>
    /// With max HP 160, each pulse deals 10.
    /// </summary>
    public const int PoisonDamageDivisor = 16;
    public const int BurnAttackPercent = 50;

    // Paralysis slow and skipped-action chance; slow percent
    public const int ParalysisSlowPercent = 50;
    public const int ParalysisSkipPercent = 25;
    public const int SlowPercent = 30;

    // Confusion: chance and power of a self-hit
    public const int ConfusionSelfHitPercent = 33;
    public const int ConfusionSelfHitPower = 40;

    // Ticks per walking step
    public const int WalkStepTicks = 6;

    // Charged hit cadence
    public const int ChargedHitInterval = 15;

    // Weather: matching moves scale by 6/5, weakened ones by 4/5; chip in permille of max HP
    public const int WeatherBoostNumerator = 6;
    /// <summary>
    /// Under weather, 100 damage becomes 120 when boosted and 80 when cut.
    /// </summary>
    public const int WeatherCutNumerator = 4;
    public const int WeatherDenominator = 5;
    /// <summary>
    /// 5 permille of 400 max HP is a 2-point chip.
    /// </summary>
    public const int WeatherChipPerMille = 5;

    // Potion cooldown
    public const int PotionCooldownTicks = 3;
}
