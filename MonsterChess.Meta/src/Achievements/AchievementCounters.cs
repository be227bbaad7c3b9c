using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Achievements;

/// <summary>The names of the cross-run counters the achievements read — one place so the catalog and the
/// events spell them the same way.</summary>
public static class AchievementCounters
{
    /// <summary>Battles won, across every profile slot.</summary>
    public const string Wins = "wins";

    /// <summary>Boss nodes beaten.</summary>
    public const string BossesBeaten = "bosses-beaten";

    /// <summary>The furthest act reached.</summary>
    public const string BestAct = "best-act";

    /// <summary>Monsters caught.</summary>
    public const string Catches = "catches";

    /// <summary>Different species the PC box held at clear.</summary>
    public const string PcBoxSpecies = "pc-box-species";

    /// <summary>Shinies caught.</summary>
    public const string ShiniesCaught = "shinies-caught";

    /// <summary>Mythical monsters caught.</summary>
    public const string MythicalsCaught = "mythicals-caught";

    /// <summary>Giant monsters caught.</summary>
    public const string GiantsCaught = "giants-caught";

    /// <summary>Evolutions into a third stage.</summary>
    public const string ThirdStageEvolutions = "third-stage-evolutions";

    /// <summary>The highest level a monster of yours has reached.</summary>
    public const string BestLevel = "best-level";

    /// <summary>Minutes spent in battles.</summary>
    public const string BattleMinutes = "battle-minutes";

    /// <summary>Battles won without losing a monster.</summary>
    public const string FlawlessWins = "flawless-wins";

    /// <summary>Flawless boss wins.</summary>
    public const string FlawlessBosses = "flawless-bosses";

    /// <summary>Battles won with a single monster left standing.</summary>
    public const string SoloWins = "solo-wins";

    /// <summary>Battles won going in a level under your opponent.</summary>
    public const string UnderdogWins = "underdog-wins";

    /// <summary>Battles won while a monster sat one hit from fainting.</summary>
    public const string ClutchWins = "clutch-wins";

    /// <summary>Strikes that dealt four times their damage, over the run.</summary>
    public const string QuadHits = "quad-hits";

    /// <summary>Catches at four stars or better.</summary>
    public const string BigCatches = "big-catches";

    /// <summary>Potions used, across the run.</summary>
    public const string PotionSaves = "potion-saves";

    /// <summary>Wins over a Giant — boss, elite or a giant species.</summary>
    public const string GiantWins = "giant-wins";

    /// <summary>The longest run of wins.</summary>
    public const string Streaks = "streaks";

    /// <summary>The most gold at once.</summary>
    public const string RichMoments = "rich-moments";

    /// <summary>Different species caught, across the whole Pokédex.</summary>
    public const string SpeciesCaught = "species-caught";

    /// <summary>Kantonian species caught (Pokédex 1–151).</summary>
    public const string KantoSpeciesCaught = "kanto-species-caught";

    /// <summary>Different Kantonian species the PC box held at clear.</summary>
    public const string KantoPcBoxSpecies = "kanto-pc-box-species";

    /// <summary>Johtonian species caught (Pokédex 152–251).</summary>
    public const string JohtoSpeciesCaught = "johto-species-caught";

    /// <summary>Different Johtonian species the PC box held at clear.</summary>
    public const string JohtoPcBoxSpecies = "johto-pc-box-species";

    /// <summary>The Legendary Birds caught — Zapdos, Moltres, Articuno.</summary>
    public const string LegendaryBirds = "legendary-birds";

    /// <summary>The Mewtwo/Mew pair caught.</summary>
    public const string GeneticPair = "genetic-pair";

    /// <summary>Huge monsters caught.</summary>
    public const string HugeCaught = "huge-caught";

    /// <summary>The most gold a run ended with.</summary>
    public const string BestGold = "best-gold";

    /// <summary>Evolutions, every stage or size step.</summary>
    public const string Evolutions = "evolutions";

    /// <summary>Battles fought at a Pharmacist node.</summary>
    public const string PharmacistBattles = "pharmacist-battles";

    /// <summary>Wins taken at full health.</summary>
    public const string PerfectWins = "perfect-wins";

    /// <summary>Battles won inside the clock.</summary>
    public const string SpeedrunWins = "speedrun-wins";

    /// <summary>Battles won by the narrowest margin.</summary>
    public const string PhotoFinishWins = "photo-finish-wins";

    /// <summary>Battles won after going down a monster — the Comeback.</summary>
    public const string ComebackWins = "comeback-wins";

    /// <summary>Boss wins by a specialist team.</summary>
    public const string SpecialistBosses = "specialist-bosses";

    /// <summary>Battles won with all five slots holding different species.</summary>
    public const string ArmyWins = "army-wins";

    /// <summary>Wins taken without chipping the opponent's board at all.</summary>
    public const string CleanSweeps = "clean-sweeps";

    /// <summary>Lucky throws.</summary>
    public const string LuckyThrows = "lucky-throws";

    /// <summary>Long runs of wins.</summary>
    public const string LongStreaks = "long-streaks";

    /// <summary>Runs of wins late in the day.</summary>
    public const string LateStreaks = "late-streaks";

    /// <summary>Shiny doubles.</summary>
    public const string ShinyDoubles = "shiny-doubles";

    /// <summary>Battles won after both sides lost their last monster.</summary>
    public const string MutualDestructions = "mutual-destructions";

    /// <summary>Battles won on the clock.</summary>
    public const string TimeoutWins = "timeout-wins";

    /// <summary>Wins over an opponent fielding your own team.</summary>
    public const string MirrorMatches = "mirror-matches";

    /// <summary>Ditto standoffs won.</summary>
    public const string DittoStandoffs = "ditto-standoffs";

    /// <summary>Seeing-double wins.</summary>
    public const string SeeingDouble = "seeing-double";

    /// <summary>Growth spurts.</summary>
    public const string GrowthSpurts = "growth-spurts";

    /// <summary>Your own monsters lost to their own strikes.</summary>
    public const string SelfKnockouts = "self-knockouts";

    /// <summary>Pocket-sand wins.</summary>
    public const string PocketSand = "pocket-sand";

    /// <summary>Iron-will wins.</summary>
    public const string IronWills = "iron-wills";

    /// <summary>Overcharged strikes.</summary>
    public const string OverchargedHits = "overcharged-hits";

    /// <summary>Crowd-control wins.</summary>
    public const string CrowdControl = "crowd-control";

    /// <summary>Coaching regrets.</summary>
    public const string CoachRegrets = "coach-regrets";

    /// <summary>Gambler wins.</summary>
    public const string GamblerWins = "gambler-wins";

    /// <summary>Lured catches.</summary>
    public const string LuredCatches = "lured-catches";

    /// <summary>Premier crafts.</summary>
    public const string PremierCrafts = "premier-crafts";

    /// <summary>Fair trades.</summary>
    public const string FairTrades = "fair-trades";

    /// <summary>Ranches.</summary>
    public const string Ranches = "ranches";

    /// <summary>The largest collected share of the best herd, to the tenth of a per cent.</summary>
    public const string BestHerdPermille = "best-herd-permille";

    /// <summary>Sky watches.</summary>
    public const string SkyWatches = "sky-watches";

    /// <summary>Wins fought at night.</summary>
    public const string NightOwls = "night-owls";

    /// <summary>Hunted monsters survived.</summary>
    public const string HuntedSurvivals = "hunted-survivals";

    /// <summary>Mythicals caught without carrying a mythical in.</summary>
    public const string MythicalStarts = "mythical-starts";

    /// <summary>Shiny teams.</summary>
    public const string ShinyTeams = "shiny-teams";
/// <summary>The prefix of a counter of branch kinds won — <c>kinds:boss</c>, <c>kinds:wild</c>,
/// <c>kinds:pharmacist</c>. A prefix, not one counter, because the set is open (design.md §5).</summary>
    public const string KindsPrefix = "kinds:";

    /// <summary>One event's visits, <c>visitor-trainer_red</c> and so on.</summary>
    public const string VisitorPrefix = "visitor-";

    /// <summary>One weather's wins, <c>weather-win-rain</c> and so on.</summary>
    public const string WeatherWinPrefix = "weather-win-";

    /// <summary>One event's visits.</summary>
    public static string Visitor(string eventId) => VisitorPrefix + eventId;

    /// <summary>One weather's wins.</summary>
    public static string WeatherWin(Weather weather) => WeatherWinPrefix + weather.ToString().ToLowerInvariant();

    /// <summary>A type's catches — one counter per type, spelled out in <see cref="All"/>.</summary>
    public static string CaughtType(ElementType type) => "caught-type-" + type.ToString().ToLowerInvariant();

    /// <summary>Every counter the achievement templates read — the fixed ones plus one per type. The
    /// ledger is an open map (design.md §5), so game code names a counter by string; this set is what
    /// keeps a misspelled one from counting forever at zero.</summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string>(
        new[]
        {
            Wins, BossesBeaten, BestAct, Catches, PcBoxSpecies,
            ShiniesCaught,
            MythicalsCaught, GiantsCaught, ThirdStageEvolutions, BestLevel, BattleMinutes,
            FlawlessWins, FlawlessBosses, SoloWins, UnderdogWins, ClutchWins,
            QuadHits, BigCatches, PotionSaves, GiantWins, Streaks, RichMoments,
            SpeciesCaught,
            KantoSpeciesCaught, KantoPcBoxSpecies, JohtoSpeciesCaught, JohtoPcBoxSpecies,
            LegendaryBirds, GeneticPair, HugeCaught,
            BestGold, Evolutions, PharmacistBattles, PerfectWins,
            SpeedrunWins, PhotoFinishWins, ComebackWins, SpecialistBosses, ArmyWins, CleanSweeps,
            LuckyThrows, LongStreaks, LateStreaks, ShinyDoubles, MutualDestructions, TimeoutWins,
            MirrorMatches, DittoStandoffs, SeeingDouble, GrowthSpurts, SelfKnockouts, PocketSand,
            IronWills, OverchargedHits, CrowdControl, CoachRegrets, GamblerWins, LuredCatches,
            PremierCrafts, FairTrades, SkyWatches, NightOwls, HuntedSurvivals, MythicalStarts,
            ShinyTeams, Ranches, BestHerdPermille, KindsPrefix + VisitorPrefix, KindsPrefix + WeatherWinPrefix,
        }.Concat(Enum.GetValues<ElementType>().Select(CaughtType)),
        StringComparer.Ordinal);
}
