using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Run;

/// <summary>
/// The run's random streams, all seeded from the run seed. A lasting stream is one generator that
/// advances for the whole run and is saved by name (<see cref="Lasting"/>); a keyed stream is rebuilt
/// from the seed, its name and its keys on every request and never saved, so it draws the same
/// whatever the player did before. No stream is seeded from another's draws, so a draw on one leaves
/// every other where it was.
/// </summary>
public sealed class RunRandom
{
    /// <summary>The lasting streams in save order. The names are save keys and are never renamed; a
    /// stream added later reads as fresh from an older save.</summary>
    private static readonly string[] LastingNames =
    [
        "learn", "shop", "seller", "tmSeller", "trader", "tutor", "collector", "naturalist", "rancher",
        "benchSeller", "coach", "events", "drops", "amulets", "boosts", "mimicBp", "battles", "captures",
    ];

    private readonly ulong seed;
    private readonly (string Name, DeterministicRandom Stream)[] lasting;
    private readonly DeterministicRandom battles;

    public RunRandom(ulong seed)
    {
        this.seed = seed;
        lasting = LastingNames.Select(name => (name, new DeterministicRandom(Key(seed, name)))).ToArray();
        Learn = Stream("learn");
        Shop = Stream("shop");
        Seller = Stream("seller");
        TmSeller = Stream("tmSeller");
        Trader = Stream("trader");
        Tutor = Stream("tutor");
        Collector = Stream("collector");
        Naturalist = Stream("naturalist");
        Rancher = Stream("rancher");
        BenchSeller = Stream("benchSeller");
        Coach = Stream("coach");
        Events = Stream("events");
        Drops = Stream("drops");
        Amulets = Stream("amulets");
        Boosts = Stream("boosts");
        MimicBp = Stream("mimicBp");
        battles = Stream("battles");
        Captures = Stream("captures");
    }

    public DeterministicRandom Learn { get; }
    public DeterministicRandom Shop { get; }
    public DeterministicRandom Seller { get; }
    public DeterministicRandom TmSeller { get; }
    public DeterministicRandom Trader { get; }
    public DeterministicRandom Tutor { get; }
    public DeterministicRandom Collector { get; }
    public DeterministicRandom Naturalist { get; }
    public DeterministicRandom Rancher { get; }
    public DeterministicRandom BenchSeller { get; }
    public DeterministicRandom Coach { get; }
    public DeterministicRandom Events { get; }
    public DeterministicRandom Drops { get; }
    public DeterministicRandom Amulets { get; }
    public DeterministicRandom Boosts { get; }
    public DeterministicRandom MimicBp { get; }
    public DeterministicRandom Captures { get; }

    /// <summary>Every lasting stream with its save name, always in the same order.</summary>
    public IEnumerable<(string Name, DeterministicRandom Stream)> Lasting() => lasting;

    /// <summary>The next battle's seed, from the battles stream.</summary>
    public ulong NextBattleSeed() => ((ulong)battles.NextUInt() << 32) | battles.NextUInt();

    /// <summary>The start's loadout draws.</summary>
    public DeterministicRandom Loadout() => Keyed("loadout");

    /// <summary>An act's map layout: the same on every call.</summary>
    public DeterministicRandom Map(int act) => Keyed("map", act);

    /// <summary>The encounter rolled at a node.</summary>
    public DeterministicRandom NodeEncounter(int act, int nodeId) => Keyed("encounter", act, nodeId);

    /// <summary>Whether a wild node holds a herd.</summary>
    public DeterministicRandom Herd(int act, int nodeId) => Keyed("herd", act, nodeId);

    /// <summary>Whether a battle's enemies grow: keyed by the battle seed, apart from the simulator's own
    /// stream of that seed.</summary>
    public DeterministicRandom Growth(ulong battleSeed) => new(Key(battleSeed, "growth"));

    /// <summary>The time of day at a node.</summary>
    public TimeOfDay Light(int act, int nodeId) => (TimeOfDay)Pick(RunRules.LightWeights, Keyed("light", act, nodeId));

    /// <summary>The arena map, 1 to 3, a node is fought on.</summary>
    public int ArenaMap(int act, int nodeId) => 1 + Pick(RunRules.ArenaMapWeights(act), Keyed("arena", act, nodeId));

    /// <summary>The weather at a node.</summary>
    public Weather Weather(int act, int nodeId, NodeKind kind) =>
        (Weather)Pick(RunRules.WeatherWeights(kind), Keyed("weather", act, nodeId));

    private DeterministicRandom Stream(string name) => lasting.First(s => s.Name == name).Stream;

    private DeterministicRandom Keyed(string name, params int[] keys) => new(Key(seed, name, keys));

    /// <summary>An index drawn by the weights, as the offers draw a tier.</summary>
    private static int Pick(IReadOnlyList<int> weights, DeterministicRandom rng) =>
        OfferBuilder.DrawTier(weights, weights.Select(_ => 1).ToArray(), rng);

    /// <summary>
    /// A stream's seed from a root, a name and integer keys, each folded in with SplitMix64. The name
    /// is hashed with FNV-1a rather than <see cref="string.GetHashCode()"/>, which changes from process
    /// to process.
    /// </summary>
    private static ulong Key(ulong root, string name, params int[] keys)
    {
        ulong hash = 0xCBF29CE484222325;
        foreach (char c in name) hash = (hash ^ c) * 0x100000001B3;
        ulong key = Mix(root ^ hash);
        foreach (int k in keys) key = Mix(key ^ (uint)k);
        return key;
    }

    private static ulong Mix(ulong x)
    {
        x += 0x9E3779B97F4A7C15;
        x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9;
        x = (x ^ (x >> 27)) * 0x94D049BB133111EB;
        return x ^ (x >> 31);
    }
}
