using MonsterChess.Content;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Run;

/// <summary>
/// The run's numbers: gold, HP, levels, prices, draw weights and the counters' schedules, kept in one
/// place so the run, the generators and the playbook read the same source.
/// </summary>
public static class RunRules
{
    // -- Battle results ------------------------------------------------

    /// <summary>Gold for a won battle, by node and act.</summary>
    public static int WinGold(NodeKind kind, int act) => kind switch
    {
        NodeKind.Boss => 10,
        NodeKind.Elite or NodeKind.Mimic => 7,
        _ => 5,
    } + act / 5;

    /// <summary>
    /// How much of the encounter stood at the end: the surviving share of its enemies in quarters,
    /// rounded up, one more at a boss.
    /// </summary>
    public static int SurvivorsWorth(NodeKind kind, int encDepth, int enemies, int enemySurvivors) =>
        (enemies == 0 ? 0 : (enemySurvivors * 4 + enemies - 1) / enemies) + (kind == NodeKind.Boss ? 1 : 0);

    /// <summary>Run HP a loss costs: a base that grows every two acts, plus what survived, at most 10.</summary>
    public static int LossHpCost(int act, int survivorsWorth) => Math.Min(10, 1 + (act + 1) / 2 + survivorsWorth);

    /// <summary>One gold per ten held, up to 5 plus the cap bonus.</summary>
    public static int Interest(int gold, int capBonus) => Math.Min(gold / 10, 5 + capBonus);

    // -- Levels --------------------------------------------------------

    /// <summary>
    /// The level an enemy fights at: what a monster that won every earlier fight would have reached,
    /// one more at an elite and two at a boss. Depth is 0-based.
    /// </summary>
    public static int EnemyLevel(NodeKind kind, int enemyDepth, Progression progression) =>
        progression.LevelForXp(progression.XpPerWin * enemyDepth) + kind switch
        {
            NodeKind.Elite => 1,
            NodeKind.Boss => 2,
            _ => 0,
        };

    /// <summary>The level bonus every rolled encounter takes: one per act past the tenth.</summary>
    public static int LateActLevels(int act) => Math.Max(0, act - 10);

    /// <summary>
    /// The level a visitor's recruit joins at: a monster that won every fight of the earlier acts on
    /// the standard map.
    /// </summary>
    public static int ShopLevel(int act, Progression progression) =>
        progression.LevelForXp(progression.XpPerWin * MapShape.Standard.BossFloor * (act - 1));

    // -- Encounters ----------------------------------------------------

    /// <summary>Act 1's first two fights are easy ones; <paramref name="depth0"/> is the 0-based run depth.</summary>
    public static bool IsOpeningFight(int act, int depth0) => act == 1 && depth0 < 2;

    /// <summary>How many enemies a node sends: wild squads grow every four fights, an elite brings one
    /// more, and a boss fights alone in the first act and with a growing squad after. Never more than
    /// a board seats.</summary>
    public static int EnemyCount(NodeKind kind, int enemyDepth)
    {
        int most = PartyLimits.Standard.BoardCapacity;
        int wild = Math.Clamp(2 + enemyDepth / 4, 1, most);
        return kind switch
        {
            NodeKind.Elite => Math.Min(most, wild + 1),
            NodeKind.Boss => Math.Clamp(enemyDepth / 4, 1, most),
            _ => wild,
        };
    }

    /// <summary>Wild nodes on the floor before the boss field strong squads.</summary>
    public static bool StrongWildFloor(int floor, int act, MapShape shape) => floor == shape.OrdinaryFloors;

    /// <summary>
    /// The capture weights of tiers 1 to 7 in an act (index 6 is the Mythical tier). Tier 5 shows up
    /// from act 5, so the collector holds it back until act 10.
    /// </summary>
    public static IReadOnlyList<int> CaptureTierWeights(int act) => act switch
    {
        <= 1 => [70, 30, 0, 0, 0, 0, 0],
        2 => [50, 35, 15, 0, 0, 0, 0],
        3 => [35, 35, 25, 5, 0, 0, 0],
        4 => [25, 30, 30, 15, 0, 0, 0],
        < 10 => [15, 25, 30, 20, 10, 0, 0],
        < 15 => [10, 20, 25, 25, 15, 5, 0],
        _ => [5, 15, 20, 25, 20, 14, 1],
    };

    /// <summary>How much more likely a species of the arena's theme is drawn than any other.</summary>
    public const int ThemeWeight = 3;

    /// <summary>The element types each arena map favours: meadow, coast and mountain.</summary>
    public static IReadOnlyList<ElementType> MapThemes(int mapAct) => mapAct switch
    {
        1 => [ElementType.Normal, ElementType.Grass, ElementType.Bug],
        2 => [ElementType.Water, ElementType.Electric, ElementType.Flying],
        _ => [ElementType.Rock, ElementType.Ground, ElementType.Fighting, ElementType.Ice],
    };

    /// <summary>The arena set an act plays on off the map: the three maps in turn.</summary>
    public static int MapAct(int act) => (act - 1) % 3 + 1;

    /// <summary>The weights of arena maps 1 to 3 at a node: mostly the act's own.</summary>
    public static IReadOnlyList<int> ArenaMapWeights(int act) =>
        Enumerable.Range(1, 3).Select(map => map == MapAct(act) ? 70 : 15).ToArray();

    /// <summary>The weights of Day, Dusk and Night at a node.</summary>
    public static IReadOnlyList<int> LightWeights { get; } = [60, 20, 20];

    /// <summary>The weights of Clear, Rain, Sun, Sandstorm and Snow at a node: mostly clear, and
    /// always clear inside the mimic's chest.</summary>
    public static IReadOnlyList<int> WeatherWeights(NodeKind kind) =>
        kind == NodeKind.Mimic ? [1, 0, 0, 0, 0] : [60, 10, 10, 10, 10];

    /// <summary>A Mimic's weight in the map's kind draw, beside the shape's wild and elite weights;
    /// none in the first act.</summary>
    public static int MimicWeight(int act) => act < 2 ? 0 : 5;

    /// <summary>The chance, in percent, that a wild node from act 20 holds a herd.</summary>
    public static int HerdChancePercent(int act) => 15;

    /// <summary>The share of team B's starting HP at which it grows, highest first.</summary>
    public static IReadOnlyList<int> GrowthPercents { get; } = [50, 25];

    /// <summary>The strength match's percent from act 10 (null: no matching): wilds a little under the
    /// player's squad, elites even, bosses above.</summary>
    public static int? MatchTarget(NodeKind kind, int act) => act < 10 ? null : kind switch
    {
        NodeKind.Wild => 90,
        NodeKind.Elite => 100,
        NodeKind.Boss => 110,
        _ => null,
    };

    /// <summary>
    /// The chance, in percent, that a fight counters the type that has been winning: none below three
    /// straight wins or before act 3, then 10 more each win, at most 50. Mimics never counter.
    /// </summary>
    public static int StreakCounterChancePercent(NodeKind kind, int act, int winStreak) =>
        kind == NodeKind.Mimic || act < 3 || winStreak < 3 ? 0 : Math.Min(50, 10 * (winStreak - 2));

    /// <summary>How many enemies counter the Tank from act 20: one, one more every ten battles, at most three.</summary>
    public static int TankCounters(int act, int battles) => act < 20 ? 0 : Math.Min(3, 1 + battles / 10);

    /// <summary>How many enemies hunt the top damage dealer from act 50: one, one more every ten battles,
    /// at most three.</summary>
    public static int DamageCounters(int act, int battles) => act < 50 ? 0 : Math.Min(3, 1 + battles / 10);

    /// <summary>Each enemy's chance to be shiny, in permille: 4, and 4 more per point of amulet bonus.</summary>
    public static int ShinyChance(int amuletBonus) => 4 * (1 + amuletBonus);

    // -- Stats ---------------------------------------------------------

    /// <summary>A giant's stats: Big has half again the HP and a tenth more of the four battle stats,
    /// Huge twice the HP and a fifth more.</summary>
    public static UnitStats GiantStats(UnitStats stats, GiantSize size) => size switch
    {
        GiantSize.Big => Scale(stats with { MaxHp = stats.MaxHp * 3 / 2 }, 110, hp: false),
        GiantSize.Huge => Scale(stats with { MaxHp = stats.MaxHp * 2 }, 120, hp: false),
        _ => stats,
    };

    /// <summary>The stones the giant-maker asks: 10 to grow Big, 20 more to grow Huge.</summary>
    public static int GiantMakerStones(GiantSize current) => current == GiantSize.None ? 10 : 20;

    /// <summary>An owned shiny's extra tenth.</summary>
    public static UnitStats OwnedShinyStats(UnitStats stats) => Scale(stats, 110);

    /// <summary>
    /// The share of its own power a tier-two shiny runs at: as much as brings its base total to the
    /// average final tier-three total, never less than its own; 100 with no tier-three species.
    /// </summary>
    public static int TierTwoShinyPercent(int baseTotal, int t3Total, int t3Count) =>
        t3Count == 0 ? 100 : Math.Max(100, t3Total * 100 / (t3Count * baseTotal));

    /// <summary>Scales HP and the four battle stats by the percent.</summary>
    public static UnitStats TierTwoShinyStats(UnitStats stats, int percent) => Scale(stats, percent);

    /// <summary>HP (unless left out) and the four battle stats times the percent, never below 1.</summary>
    private static UnitStats Scale(UnitStats s, int percent, bool hp = true) => s with
    {
        MaxHp = hp ? Percent(s.MaxHp, percent) : s.MaxHp,
        Attack = Percent(s.Attack, percent),
        Defense = Percent(s.Defense, percent),
        SpecialAttack = Percent(s.SpecialAttack, percent),
        SpecialDefense = Percent(s.SpecialDefense, percent),
    };

    private static int Percent(int value, int percent) => (int)Math.Max(1L, (long)value * percent / 100);

    // -- Drops and prices ----------------------------------------------

    /// <summary>What a fallen enemy adds to a battle's stone chance, in percent, by its stage.</summary>
    public static int StoneDropWeight(int stage) => stage switch
    {
        <= 0 => 0,
        1 => 10,
        _ => 20,
    };

    /// <summary>A stone's price: 10 gold, 15 for Dragon.</summary>
    public static int StonePrice(ElementType type) => type == ElementType.Dragon ? 15 : 10;

    /// <summary>A TM's price at the TM seller, by tier 1 to 3.</summary>
    public static int TmPrice(int tier) => tier switch
    {
        <= 1 => 8,
        2 => 14,
        _ => 20,
    };

    /// <summary>The percent chances of TM tiers 1 to 3 in acts 1, 2, 3 and 4 on.</summary>
    public static IReadOnlyList<int> TmTierWeights(int act) => act switch
    {
        <= 1 => [80, 20, 0],
        2 => [65, 30, 5],
        3 => [50, 35, 15],
        _ => [35, 40, 25],
    };

    /// <summary>An amulet's draw weight by rarity: 5, 3 and 1.</summary>
    public static int AmuletWeight(AmuletRarity rarity) => rarity switch
    {
        AmuletRarity.Common => 5,
        AmuletRarity.Uncommon => 3,
        _ => 1,
    };

    /// <summary>A monster's shop price by tier, where a mode sells monsters.</summary>
    public static int MonsterPrice(int tier) => 3 * tier;

    /// <summary>The tutor's price for a move: 5 gold per star of its learn-level band.</summary>
    public static int TutorPrice(int learnLevel) => 5 * Math.Max(1, SpellSpec.LearnLevels.Count(level => level <= learnLevel));

    /// <summary>The Rancher's fee per Pokémon taken, on top of his 150: 10, and one more each act.</summary>
    public static int RancherGoldPerSacrifice(int act) => 10 + act;

    // -- The ball crafter (from act 20, more every 5 acts) --------------

    private static int CrafterSteps(int act) => Math.Max(0, act - 20) / 5;

    public static int CrafterStones(int act) => 8 + 2 * CrafterSteps(act);

    public static int CrafterTms(int act) => 2 + CrafterSteps(act);

    /// <summary>The percent chances of Ultra Balls and of a Premier Ball, read cumulatively; the rest is vitamins.</summary>
    public static IReadOnlyList<int> CrafterOdds(int act) => [20, 30];

    public static int CrafterUltraBalls(int act) => 3 + CrafterSteps(act);

    public static int CrafterPremierBalls(int act) => 1;

    public static int CrafterVitamins(int act) => 2 + CrafterSteps(act);

    // -- Stone visitors ------------------------------------------------

    /// <summary>Stones per piece of a merchant's ware; the healer and the altar, who sell none, ask the
    /// Rare Candy's 10.</summary>
    public static int WarePrice(StoneWare ware) => ware switch
    {
        StoneWare.GreatBall => 4,
        StoneWare.UltraBall => 6,
        _ => 10,
    };

    public static string WareName(StoneWare ware) => ware switch
    {
        StoneWare.GreatBall => "Great Ball",
        StoneWare.UltraBall => "Ultra Ball",
        _ => "Rare Candy",
    };

    /// <summary>
    /// The most pieces a stone visitor sells at once: a heal never past 20 HP, one lure, otherwise
    /// no limit.
    /// </summary>
    public static int MaxStoneUnits(IReadOnlyList<EventOutcome> outcomes, int hp) => outcomes switch
    {
        [HpOutcome { Amount: > 0 } heal] => (Math.Max(0, 20 - hp) + heal.Amount - 1) / heal.Amount,
        [LureOutcome] => 1,
        _ => int.MaxValue,
    };
}
