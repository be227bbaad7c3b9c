using System.Globalization;
using System.Text.Json.Nodes;
using MonsterChess.Content;
using MonsterChess.Meta.Run;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Modes.Capture;

/// <summary>Capture mode: balls tied to monsters in wild and boss
/// battles, the catches they roll, and runs started from the PC
/// Box.</summary>
public sealed class CaptureExtension : ModeExtension
{
    /// <summary>Balls work in wild and boss battles only.</summary>
    public const string WildAndBossOnlyReason = "Balls only work in wild and boss battles.";

    /// <summary>Balls work from the second battle on.</summary>
    public const string FirstBattleReason = "Balls work from the second battle on.";

    // Per-monster tied balls; each list ends with the last ball tied.
    private readonly SortedDictionary<int, List<BallKind>> setBalls = [];

    /// <summary>Balls in the bag.</summary>
    public int Balls => bag.Sum();

    /// <summary>Balls of one kind in the bag.</summary>
    public int BallsOf(BallKind kind) => bag[(int)kind];

    /// <summary>Monsters caught, ever.</summary>
    public int Caught { get; private set; }

    // Balls in the bag, by kind.
    private readonly int[] bag = new int[Enum.GetValues<BallKind>().Length];

    internal CaptureExtension(RoguelikeRun run) : base(run) { }


    /// <summary>The chance, permille, to catch an enemy with one ball of
    /// a kind.</summary>
    public int ChanceFor(int enemyIndex, BallKind kind) => StackChance(enemyIndex, [kind]);

    /// <summary>The chance, permille, to catch an enemy with what is tied there.</summary>
    public int ChanceFor(int enemyIndex) =>
        setBalls.TryGetValue(enemyIndex, out var stack) ? StackChance(enemyIndex, stack) : ChanceFor(enemyIndex, BallKind.Poke);

    /// <summary>The chance, permille, with <paramref name="count"/> more of
    /// <paramref name="kind"/> tied last on this monster.</summary>
    public int ChanceWith(int enemyIndex, BallKind kind, int count = 1) =>
        StackChance(enemyIndex, BallsOn(enemyIndex).Concat(Enumerable.Repeat(kind, count)));

    /// <summary>Monsters with balls tied.</summary>
    public IReadOnlyCollection<int> SetBalls => setBalls.Keys;

    /// <summary>The last kind tied on an enemy, or null.</summary>
    public BallKind? KindOn(int enemyIndex) =>
        setBalls.TryGetValue(enemyIndex, out var stack) ? stack[^1] : null;

    /// <summary>The balls tied on an enemy, active last.</summary>
    public IReadOnlyList<BallKind> BallsOn(int enemyIndex) =>
        setBalls.TryGetValue(enemyIndex, out var stack) ? stack : [];

    /// <summary>The strongest ball tied on an enemy, or null.</summary>
    public BallKind? BestOn(int enemyIndex) =>
        setBalls.TryGetValue(enemyIndex, out var stack) ? stack.Max() : null;

    /// <summary>Whether a ball could be tied.</summary>
    public IntentResult CanSetBall(int enemyIndex, BallKind kind = BallKind.Poke)
    {
        var reason = CanTieTo(enemyIndex);
        if (!reason.Ok) return reason;
        // Five balls is the stack limit; BallsThatFit, CanMoveBall and ReadSnapshot use the same
        // limit.
        if (BallsOn(enemyIndex).Count >= CaptureRules.MaxBallsPerEnemy)
            return IntentResult.Refused(StackFullReason);
        return BallsOf(kind) == 0
            ? IntentResult.Refused(NotOwnedReason(kind))
            : IntentResult.Done;
    }

    /// <summary>How many of the kind still fit on an enemy and in the bag.</summary>
    public int BallsThatFit(int enemyIndex, BallKind kind) =>
        CanTieTo(enemyIndex).Ok
            ? Math.Max(0, Math.Min(BallsOf(kind), CaptureRules.MaxBallsPerEnemy - BallsOn(enemyIndex).Count))
            : 0;

    /// <summary>Ties a ball, taking one from the bag.</summary>
    public IntentResult SetBall(int enemyIndex, BallKind kind = BallKind.Poke) =>
        Run.Journal.Intent(nameof(SetBall), () => SetBallCore(enemyIndex, kind), enemyIndex, (int)kind);

    private IntentResult SetBallCore(int enemyIndex, BallKind kind)
    {
        // The checks run before the ball leaves the bag, so a refusal never costs a ball.
        var reason = CanSetBall(enemyIndex, kind);
        if (!reason.Ok) return reason;
        // The ball is taken through the journaled TakeBall, so the bag change is journaled as its
        // own call inside SetBall.
        TakeBall(kind);
        Tie(enemyIndex, kind);
        return reason;
    }

    /// <summary>Removes the most recent ball, returning it to the bag.</summary>
    public IntentResult UnsetBall(int enemyIndex) =>
        Run.Journal.Intent(nameof(UnsetBall), () => UnsetBallCore(enemyIndex), enemyIndex);

    private IntentResult UnsetBallCore(int enemyIndex)
    {
        if (Run.Phase != RunPhase.Placement) return Wrong();
        var kind = Untie(enemyIndex);
        if (kind == null) return IntentResult.Refused(NoBallHereReason);
        GrantBalls(1, kind.Value);
        return IntentResult.Done;
    }

    /// <summary>Whether the top ball could move to another enemy.</summary>
    public IntentResult CanMoveBall(int from, int to)
    {
        var reason = CanTieTo(to);
        if (!reason.Ok) return reason;
        if (!setBalls.ContainsKey(from)) return IntentResult.Refused(NoBallHereReason);
        if (from != to && BallsOn(to).Count >= CaptureRules.MaxBallsPerEnemy)
            return IntentResult.Refused(StackFullReason);
        return IntentResult.Done;
    }

    /// <summary>Moves the top ball to another enemy.</summary>
    public IntentResult MoveBall(int from, int to) =>
        Run.Journal.Intent(nameof(MoveBall), () => MoveBallCore(from, to), from, to);

    private IntentResult MoveBallCore(int from, int to)
    {
        var reason = CanMoveBall(from, to);
        // Moving a ball onto the same enemy changes nothing and still reports success; the
        // full-stack check is skipped for that case in CanMoveBall.
        if (reason.Ok && from != to) Tie(to, Untie(from)!.Value);
        return reason;
    }

    private void Tie(int enemyIndex, BallKind kind)
    {
        if (!setBalls.TryGetValue(enemyIndex, out var stack))
            setBalls[enemyIndex] = stack = [];
        stack.Add(kind);
    }

    private BallKind? Untie(int enemyIndex)
    {
        if (!setBalls.TryGetValue(enemyIndex, out var stack)) return null;
        var kind = stack[^1];
        stack.RemoveAt(stack.Count - 1);
        if (stack.Count == 0) setBalls.Remove(enemyIndex);
        return kind;
    }

    private int StackChance(int enemyIndex, IEnumerable<BallKind> stack,
        GiantSize? size = null) =>
        CaptureRules.StackChancePermille(PokeChance(enemyIndex, size), stack);

    // A monster that grew in battle counts as huge.
    private GiantSize SizeIn(int enemyIndex, BattleResult result) =>
        result.Events.OfType<UnitGrew>().Any(grew => grew.UnitId - Run.Pending!.Setup.TeamA.Count == enemyIndex)
            ? GiantSize.Huge
            : Run.Encounter!.Units[enemyIndex].Giant;

    /// <summary>
    /// Order matters: the amulet bonus is applied and capped at 1000 first; a shiny then skips the
    /// size and lure adjustments altogether.
    /// </summary>
    private int PokeChance(int enemyIndex, GiantSize? size = null)
    {
        var unit = Run.Encounter!.Units[enemyIndex];
        var species = Run.Catalog.ById(unit.SpeciesId);
        // A species with no tier in the party counts as tier 1.
        var raw = Run.Party.Tiers.TryGetValue(species.Id, out var tier) ? tier : 1;
        var tierFraction = unit.Shiny ? ShinyBoost.CatchTier(raw) : raw;
        var chance = CaptureRules.PokeChancePermille(
            tierFraction, species.Stage, Run.Encounter!.ShownLevel);
        chance = Math.Min(1000, AmuletEffects.Grow(
            chance, AmuletEffects.CatchPercent(Run.Amulets)));
        if (unit.Shiny) return CaptureRules.ShinyPokeChancePermille(chance);
        var sized = CaptureRules.SizedPokeChancePermille(
            chance, Run.Encounter!.Kind == NodeKind.Boss,
            size ?? unit.Giant, Run.Act);
        // A lured monster's chance is halved but kept at least 1 permille, so 1 stays 1 and 7
        // becomes 3.
        return unit.Lured ? Math.Max(1, sized / 2) : sized;
    }

    /// <summary>Sells a ball back, for its kind's sell price.</summary>
    public IntentResult SellBall(BallKind kind = BallKind.Poke) =>
        Run.Journal.Intent(nameof(SellBall), () => SellBallCore(kind), (int)kind);

    private IntentResult SellBallCore(BallKind kind)
    {
        // Gold is granted only if a ball was really taken from the bag.
        var reason = TakeBall(kind);
        if (reason.Ok) Run.Party.GrantGold(CaptureRules.BallSellPrice(kind));
        return reason;
    }



    /// <summary>Takes a ball of that kind from the bag, if owned.</summary>
    public IntentResult TakeBall(BallKind kind = BallKind.Poke) =>
        Run.Journal.Intent(nameof(TakeBall), () => TakeBallCore(kind), (int)kind);

    private IntentResult TakeBallCore(BallKind kind)
    {
        if (bag[(int)kind] == 0) return IntentResult.Refused(NotOwnedReason(kind));
        bag[(int)kind]--;
        return IntentResult.Done;
    }

    /// <summary>Puts balls in the bag.</summary>
    public void GrantBalls(int count, BallKind kind = BallKind.Poke) =>
        Run.Journal.Call(nameof(GrantBalls), () => GrantBallsCore(count, kind), count, (int)kind);

    private void GrantBallsCore(int count, BallKind kind)
    {
        // A negative count throws, so the bag can never be driven below zero this way.
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        bag[(int)kind] += count;
    }

    /// <summary>Rolls once a battle: each fallen monster's stack against
    /// its chance, fixed when first rolled.</summary>
    public IReadOnlyList<CaptureRoll> RollCaptures(BattleResult result) =>
        Run.Journal.Call(nameof(RollCaptures), () => RollCapturesCore(result));

    private IReadOnlyList<CaptureRoll> RollCapturesCore(BattleResult result)
    {
        if (Run.Phase != RunPhase.Battle || Run.Pending == null)
            throw new InvalidOperationException(
                $"No battle to roll captures for in phase {Run.Phase}.");

        // Rolls are computed once per battle and cached, so a second call returns the same
        // outcomes without drawing again from the capture stream; BattleStarting and Resolve clear
        // the cache.
        if (captures != null) return captures;
        var deaths = DeathSites.Of(Run.Pending.Setup, result.Events);
        var rolls = new List<CaptureRoll>();
        var taken = new List<Location>();
        foreach (var index in setBalls.Keys)
        {
            // Only enemies with balls tied are rolled, and one that never died is skipped, so its
            // balls stay tied until Resolve returns them to the bag.
            var death = deaths.Where(d => d.EnemyIndex == index).Cast<DeathSite?>().FirstOrDefault();
            if (death == null) continue; // still on the field, nothing to catch
            var species = Run.Catalog.ById(Run.Encounter!.Units[index].SpeciesId);
            // The size counts growth during this battle, so a monster that grew is rolled as huge
            // even if it started smaller.
            var chance = StackChance(index, setBalls[index], SizeIn(index, result));
            // NextInt(1000) gives 0 to 999, so a chance of 1000 always catches and 0 never does;
            // with chance 250, draws 0 to 249 catch.
            var caught = Run.Streams.Captures.NextInt(1000) < chance;
            Location? at = null;
            if (caught)
            {
                // Each catch in this battle reserves its spot in taken, so two monsters caught in
                // the same battle are never given the same landing spot.
                at = Run.Party.NextCatchSpot(taken);
                taken.Add(at);
            }
            // BestOn cannot be null here, because every key in setBalls has a non-empty stack;
            // Untie removes a key once its stack empties.
            rolls.Add(new CaptureRoll(index, species.Id, death.Value.At, death.Value.Tick, caught, at, BestOn(index)!.Value));
        }
        captures = rolls;
        return captures;
    }

    /// <summary>Brings a monster from the PC Box to a bench slot.</summary>
    public IntentResult BringFromDeposit(int slot, int speciesId, bool shiny = false, int level = 1) =>
        Run.Journal.Intent(nameof(BringFromDeposit), () => BringFromDepositCore(slot, speciesId, shiny, level), slot, speciesId, shiny, level);

    private IntentResult BringFromDepositCore(int slot, int speciesId, bool shiny, int level)
    {
        if (Run.Phase != RunPhase.ChoosingStarter) return Wrong();
        if (slot < 0 || slot >= Run.Party.Limits.BenchSlots) return IntentResult.Refused(Party.NoSuchSlotReason);
        if (!Run.Party.Tiers.ContainsKey(speciesId)) return IntentResult.Refused(Party.NoSuchSpeciesReason);
        if (level < 1) return IntentResult.Refused(NoSuchLevelReason);
        fromDeposit[slot] = new DepositEntry(speciesId, shiny);
        fromDepositLevels[slot] = level;
        return IntentResult.Done;
    }

    /// <summary>The monsters to bring, by PC slot.</summary>
    public IReadOnlyDictionary<int, DepositEntry> Brought => fromDeposit;
    private readonly SortedDictionary<int, DepositEntry> fromDeposit = [];

    /// <summary>Levels for the brought monsters, by PC slot.</summary>
    private readonly Dictionary<int, int> fromDepositLevels = [];

    // The slot that leads when the run starts from the PC Box.
    private int? leadSlot;

    /// <summary>Starts the run with the brought monsters, the first slot
    /// leading.</summary>
    public IntentResult StartFromDeposit() =>
        Run.Journal.Intent(nameof(StartFromDeposit), StartFromDepositCore);

    private IntentResult StartFromDepositCore()
    {
        if (Run.Phase != RunPhase.ChoosingStarter) return Wrong();
        if (fromDeposit.Count < CaptureRules.DepositStartersMin)
            return IntentResult.Refused(DepositTooSmallReason);
        // fromDeposit is sorted, so the lowest bench slot leads and sets the starter species.
        var lead = fromDeposit.Keys.First();
        Run.StarterId = fromDeposit[lead].SpeciesId;
        leadSlot = lead;
        Run.Begin();
        // The lead is looked up on its bench slot after Begin, so StarterChosen must already have
        // recruited the brought monsters there.
        Run.Party.MoveToCell(Run.Party.MonsterAt(new BenchLocation(lead))!.Value,
            RoguelikeRun.StarterCell);
        return IntentResult.Done;
    }

    internal override void StarterChosen()
    {
        foreach (var (slot, entry) in fromDeposit)
        {
            // Only the lead is raised to at least the start's lead level; the others keep the
            // level they were brought with.
            var level = slot == leadSlot
                ? Math.Max(fromDepositLevels[slot], Run.Start.LeadLevel)
                : fromDepositLevels[slot];
            Run.Party.Recruit(entry.SpeciesId, level, new BenchLocation(slot),
                out _, shiny: entry.Shiny);
        }
        fromDeposit.Clear();
        fromDepositLevels.Clear();

        // Every run starting through this mode begins with five Poke Balls, whether or not
        // monsters were brought.
        GrantBalls(CaptureRules.StarterBalls);
    }

    internal override void BattleStarting() => captures = null;

    internal override BoardItem? WareItem(StoneWare ware) => ware switch
    {
        StoneWare.GreatBall => new PokeballItem(default, 0, BallKind.Great),
        StoneWare.UltraBall => new PokeballItem(default, 0, BallKind.Ultra),
        _ => null,
    };

    internal override BoardItem CraftBall(BallKind kind) => new PokeballItem(default, 0, kind);

    internal override BoardItem? LoadoutBall(LoadoutItem item) => item switch
    {
        LoadoutItem.Pokeball => new PokeballItem(default, 0, BallKind.Poke),
        LoadoutItem.GreatBall => new PokeballItem(default, 0, BallKind.Great),
        LoadoutItem.UltraBall => new PokeballItem(default, 0, BallKind.Ultra),
        LoadoutItem.PremierBall => new PokeballItem(default, 0, BallKind.Premier),
        _ => null,
    };

    internal override bool Grant(BoardItem item)
    {
        if (item is not PokeballItem ball) return false;
        GrantBalls(1, ball.Kind);
        return true;
    }

    internal override JsonObject WriteSnapshot()
    {
        var balls = new JsonObject();
        // Only kinds with a nonzero count are written; ReadSnapshot leaves kinds that are absent
        // untouched.
        foreach (var kind in Enum.GetValues<BallKind>().Where(k => bag[(int)k] > 0))
            balls[kind.ToString()] = bag[(int)kind];
        var tied = new JsonArray();
        foreach (var (enemyIndex, stack) in setBalls)
            foreach (var kind in stack)
                tied.Add(new JsonArray(enemyIndex, kind.ToString()));
        return new JsonObject { ["balls"] = balls, ["caught"] = Caught, ["tied"] = tied };
    }

    internal override void ReadSnapshot(JsonObject state)
    {
        var balls = SaveJson.Obj(state, "balls");
        if (balls != null)
            foreach (var (key, value) in balls)
                if (SaveJson.Enum<BallKind>(key) is { } kind)
                    bag[(int)kind] = Math.Max(0, SaveJson.Int(value));
        Caught = Math.Max(0, SaveJson.Int(state, "caught"));
        // Without an encounter the count is 0, so every tied ball goes back to the bag instead.
        var count = Run.Encounter?.Units.Count ?? 0;
        foreach (var pair in SaveJson.Arr(state, "tied").OfType<JsonArray>())
        {
            // Malformed pairs and unknown kinds are skipped, so those balls are lost rather than
            // restored.
            if (pair.Count != 2 || SaveJson.Enum<BallKind>(SaveJson.Str(pair[1])) is not { } kind)
                continue;
            var index = SaveJson.Int(pair[0], -1);
            // A ball is retied only in placement or battle, on a valid enemy with room; otherwise
            // it goes to the bag, so no saved ball is lost.
            if (index >= 0 && index < count && Run.Phase is RunPhase.Placement or RunPhase.Battle
                && BallsOn(index).Count < CaptureRules.MaxBallsPerEnemy)
                Tie(index, kind); // back in the stack the ball came from
            else
                bag[(int)kind]++; // nowhere to tie it back to
        }
    }

    /// <summary>
    /// Invariant culture keeps the digest the same on every machine, so digests can be compared
    /// between runs.
    /// </summary>
    internal override string Digest() =>
        string.Create(CultureInfo.InvariantCulture,
        $"balls {string.Join(",", bag.Select(b => b.ToString(CultureInfo.InvariantCulture)))} " +
        $"set {string.Join(",", setBalls.Select(b => b.Key.ToString(CultureInfo.InvariantCulture) + ":" + string.Join("+", b.Value)))} " +
        $"caught {Caught}");

    internal override ModeReport Resolve(BattleResult result)
    {
        // Uses the same cached rolls as any earlier call in this battle, so captures shown before
        // resolving match what is granted.
        var rolls = RollCaptures(result);
        var outcomes = new List<CaptureRoll>(rolls.Count);
        var caughtIds = new HashSet<int>();
        var shinyCaught = new List<int>();
        foreach (var roll in rolls)
        {
            if (!roll.Caught) { outcomes.Add(roll); continue; }

            var species = Run.Catalog.ById(roll.SpeciesId);
            var encounter = Run.Encounter!;
            var foe = encounter.Units[roll.EnemyIndex];
            var moves = EncounterGenerator.UnitMoves(Run.Catalog, encounter, foe);
            var size = CaptureRules.CaughtSize(
                encounter.Kind == NodeKind.Boss, species.Id,
                SizeIn(roll.EnemyIndex, result));
            var at = roll.LandsAt;
            var landedAt = at != null
                ? Run.Party.RecruitCaught(species.Id, encounter.ShownLevel, moves, at, out var caughtId, size, foe.Shiny)
                : Run.Party.RecruitCaught(species.Id, encounter.ShownLevel, moves, out caughtId, size, foe.Shiny);
            caughtIds.Add(caughtId);
            if (foe.Shiny) shinyCaught.Add(species.Id);
            // The roll's landing spot is replaced with where the unit actually ended up.
            outcomes.Add(roll with { LandsAt = landedAt });
        }

        // Catch experience scales with the number caught: three catches award three times CatchXp
        // to every monster but the ones caught.
        var ups = caughtIds.Count == 0
            ? Array.Empty<LevelUp>()
            : PartyBattle.AwardAll(
                Run.Party, Run.Party.Progression.CatchXp * caughtIds.Count, caughtIds);
        Caught += outcomes.Count(c => c.Caught);
        // Balls on monsters that never fell go back in the bag.
        foreach (var (enemyIndex, stack) in setBalls.ToArray())
            if (rolls.All(c => c.EnemyIndex != enemyIndex))
                foreach (var kind in stack) GrantBalls(1, kind);
        // Every stack is cleared after resolving, so no ball stays tied into the next battle.
        setBalls.Clear();
        captures = null;

        return new CaptureReport(
            outcomes.Where(c => c.Caught).Select(c => c.SpeciesId).ToArray(),
            outcomes.Where(c => !c.Caught).Select(c => c.SpeciesId).ToArray(),
            outcomes
        )
        { LevelUps = ups, ShinyCaught = shinyCaught };
    }

    /// <summary>Why a ball for that kind's taking is refused.</summary>
    public static string NotOwnedReason(BallKind kind) =>
        "You have no " + CaptureRules.BallName(kind) + ".";

    /// <summary>Why a stack can't take one more ball.</summary>
    public static readonly string StackFullReason =
        "That monster already has 5 balls.";

    /// <summary>What a ball tied on nothing says.</summary>
    public const string NoBallHereReason = "That monster has no ball.";

    /// <summary>What naming no enemy says.</summary>
    public const string NoSuchEnemyReason = "There is no such enemy.";

    /// <summary>What bringing a monster below level 1 says.</summary>
    public const string NoSuchLevelReason = "A monster starts at level 1 or higher.";

    /// <summary>Why too few monsters are brought to start without a starter.</summary>
    public static readonly string DepositTooSmallReason =
        "Bring at least 2 from the PC Box to start without a starter.";

    /// <summary>Why a ball can't be tied there yet.</summary>
    public IntentResult CanTieTo(int enemyIndex)
    {
        if (Run.Phase != RunPhase.Placement) return Wrong();
        if (Run.CurrentNode.Kind is not (NodeKind.Wild or NodeKind.Boss))
            return IntentResult.Refused(WildAndBossOnlyReason);
        // Depth 1 is the first battle, where balls are refused.
        if (IsFirstBattle(Run)) return IntentResult.Refused(FirstBattleReason);
        // Indices are checked against the enemy count, so negative or too-large indices are
        // refused before any stack lookup.
        return enemyIndex >= 0 && enemyIndex < Run.Enemy.Count ? IntentResult.Done
            : IntentResult.Refused(NoSuchEnemyReason);
    }

    internal static bool IsFirstBattle(RoguelikeRun run) => run.Depth == 1;

    private static IntentResult Wrong() => IntentResult.Refused("You can't do that right now.");

    // Rolled once a battle; cleared when a battle begins or resolves.
    private IReadOnlyList<CaptureRoll>? captures;
}
