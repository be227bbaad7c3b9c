/*
 * Holds the run's authored content as static read-only lists: amulets, event visitors, starting
 * loadouts, achievements, meta upgrades and elite squads. Each list is built once, when GameData
 * is first used, from positional constructors that take ids, display text, costs and the modifiers
 * or outcomes an entry applies. Entries point at each other and at the species tables by plain
 * values. The egg gift recruits species 133, the trader species 10, the Dojo squad fields 106, 237
 * and 107, and achievements name a reward loadout or amulet by its string id. Renaming an id
 * therefore means renaming every place that quotes it. In every upgrade, the count given before
 * its array equals the array's length. Event text holds placeholders in braces, such as {gold} and
 * {price}, in place of fixed numbers.
 */
using MonsterChess.Meta.Achievements;
using MonsterChess.Meta.Run;
using MonsterChess.Sim.Types;

namespace MonsterChess.Content;

public static partial class GameData
{
    /// <summary>Three or more come from act 1; together they carry every modifier.</summary>
    public static IReadOnlyList<AmuletSpec> Amulets { get; } =
    [
        new("amulet_attack", "Power Charm", "+10% Attack for every monster.", 1, AmuletRarity.Common,
            new UnitStatModifier(AmuletStat.Attack, 10)),
        new("amulet_water", "Mystic Water", "+15% Sp. Atk for Water monsters.", 1, AmuletRarity.Common,
            new UnitStatModifier(AmuletStat.SpecialAttack, 15, [ElementType.Water])),
        new("amulet_gold", "Amulet Coin", "+1 gold every battle.", 1, AmuletRarity.Common, new GoldPerBattleModifier(1)),
        new("amulet_xp", "Lucky Egg", "+1 XP every battle.", 1, AmuletRarity.Common, new XpPerBattleModifier(1)),
        new("amulet_catch", "Catch Charm", "+10% catch chance.", 1, AmuletRarity.Uncommon, new CatchChanceModifier(10)),
        new("amulet_heal", "Leftovers", "Heals 1 HP after every win.", 3, AmuletRarity.Uncommon, new HpPerWinModifier(1)),
        new("amulet_interest", "Piggy Bank", "+2 to the interest cap.", 3, AmuletRarity.Uncommon, new InterestCapModifier(2)),
        new("amulet_shiny", "Shiny Charm", "A shiny turns up more often.", 5, AmuletRarity.Rare, new ShinyChanceModifier(1)),
    ];

    /// <summary>Every way a visitor takes, and every outcome, at least once. The naturalist is no event.</summary>
    public static IReadOnlyList<EventSpec> Events { get; } =
    [
        new("lost_pokemon", EventAccepts.Nothing, "A lost {name} wanders up. Drag it to your bench to take it in.", [],
            IsStray: true),
        new("egg_gift", EventAccepts.Nothing, "A breeder hands out an egg. Drag it to your bench.", [new RecruitOutcome(133)]),
        new("grinning_gambler", EventAccepts.Gold, "A grinning gambler bets you {gold} gold on a coin toss: heads, he pays you more back; tails, it costs you 2 HP.",
            [new ChanceOutcome([new(1, [new GoldOutcome(12)]), new(1, [new HpOutcome(-2)])])], new EventCost(5)),
        new("wandering_trader", EventAccepts.Gold, "A trader sells a bundle for {gold} gold: a TM, an amulet and a Caterpie.",
            [new TmOutcome(), new AmuletOutcome(), new RecruitOutcome(10)], new EventCost(6)),
        new("stone_miner", EventAccepts.Monster, "A stone miner digs up 2 stones for a monster's help. Drag one onto him.",
            [new StonesOutcome(2)]),
        new("sparring_trainer", EventAccepts.Monster, "A trainer spars with a monster you lend her, for 2 HP: it gains XP, "
            + "and one of your monsters a level.", [new XpOutcome(6, false), new LevelsOutcome(1, true)], new EventCost(0, 2)),
        new("giant_maker", EventAccepts.Monster, "The Giant-maker grows a monster dragged onto him, for stones of its type.",
            [new GiantOutcome()], MinAct: 10),
        new("healer", EventAccepts.Stones, "A healer mends 5 HP for every {price} stones.", [new HpOutcome(5)], MinAct: 10),
        new("merchant", EventAccepts.Stones, "A merchant sells a {ware} for {price} stones.", [new WareOutcome()], MinAct: 10),
        new("old_altar", EventAccepts.Stones, "An old altar takes {price} stones to lure a Mythical into a later wild fight.",
            [new LureOutcome()], MinAct: 10),
        new("ball_crafter", EventAccepts.Crafter, "A ball crafter takes {stones} stones and {tms} TMs to craft a prize.",
            [new CraftOutcome()], MinAct: 20),
    ];

    /// <summary>One loadout per item.</summary>
    public static IReadOnlyList<LoadoutSpec> Loadouts { get; } =
    [
        new("tm_pack", LoadoutItem.RandomTm, 2),
        new("stone_pack", LoadoutItem.RandomStone, 3),
        new("potions", LoadoutItem.Potion, 2),
        new("vitamin", LoadoutItem.Vitamin, 1),
        new("ether", LoadoutItem.Ether, 1),
        new("max_ether", LoadoutItem.MaxEther, 1),
        new("poke_balls", LoadoutItem.Pokeball, 3),
        new("great_balls", LoadoutItem.GreatBall, 2),
        new("ultra_balls", LoadoutItem.UltraBall, 1),
        new("premier_ball", LoadoutItem.PremierBall, 1),
    ];

    /// <summary>
    /// Each achievement gives a kind, the counter it reads and a target: first_win wants 1 win,
    /// boss_hunter 1 boss beaten, act_five a best act of 5. first_win rewards the great_balls
    /// loadout and boss_hunter the amulet_gold amulet, both by their ids in the lists of this
    /// class. Those ids must therefore stay in step with Loadouts and Amulets. act_five names no
    /// reward.
    /// </summary>
    public static IReadOnlyList<AchievementDef> Achievements { get; } =
    [
        new("first_win", "First Win", "Win a battle.", AchievementKind.Goal, AchievementCounters.Wins, 1, RewardLoadout: "great_balls"),
        new("boss_hunter", "Boss Hunter", "Beat bosses.", AchievementKind.Tally, AchievementCounters.BossesBeaten, 1, RewardAmulet: "amulet_gold"),
        new("act_five", "Act Five", "Reach act 5.", AchievementKind.Goal, AchievementCounters.BestAct, 5),
    ];

    /// <summary>One upgrade per kind.</summary>
    public static IReadOnlyList<UpgradeDef> Upgrades { get; } =
    [
        new("gold_pouch", "Gold Pouch", "Start with more gold.", UpgradeKind.Gold, 3, [1, 2, 3]),
        new("backpack", "Backpack", "Take one more loadout.", UpgradeKind.Backpack, 2, [2, 4]),
        new("vigor", "Vigor", "Your monsters start stronger.", UpgradeKind.Vigor, 3, [2, 3, 4]),
        new("bank", "Bank", "Raise the interest cap.", UpgradeKind.Interest, 2, [2, 4]),
        new("socket", "Socket", "Wear one more start amulet.", UpgradeKind.Socket, 2, [3, 6]),
        new("tutor", "Tutor", "Your lead starts a level higher.", UpgradeKind.Tutor, 3, [2, 4, 6]),
        new("beacon", "Beacon", "Visitors come more often.", UpgradeKind.Visitor, 2, [2, 4]),
        new("prospector", "Prospector", "Stones drop more often.", UpgradeKind.StoneDrop, 2, [2, 4]),
    ];

    /// <summary>The elite teams, enemy rows 4 (front) to 7 (back).</summary>
    public static IReadOnlyList<EliteSquad> Squads { get; } =
    [
        new("Dojo", 2, [new EncounterUnit(106, 2, 5), new EncounterUnit(237, 3, 4), new EncounterUnit(107, 4, 5)]),
    ];
}
