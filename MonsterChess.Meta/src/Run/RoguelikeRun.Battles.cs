using MonsterChess.Content;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Saves;
using MonsterChess.Meta.Upgrades;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;
using System.Text.Json.Nodes;

namespace MonsterChess.Meta.Run;

public sealed partial class RoguelikeRun
{
    private BattleReport ResolveBattleCore(BattleResult result)
    {
        if (Phase != RunPhase.Battle || pending is null)
        {
            throw new InvalidOperationException($"No battle to resolve in phase {Phase}.");
        }

        // Snapshot of each monster's full experience before anything is paid, so the report can
        // show per-monster gains after level-ups, the mode grant and any release have all
        // happened.
        var partyXpBeforeBattle = Party.Monsters.ToDictionary(monster => monster.Id, TotalXp);
        var xp = PartyBattle.Apply(Party, pending, result, CurrentNode.Kind, AmuletEffects.XpPerBattle(Amulets));
        LastBattleStats = BattleStats.From(result.Events, pending);
        var node = CurrentNode.Kind;
        // Captured before pending is cleared; unit ids at or above this count belong to the enemy
        // team, which the loss cost uses to count enemy survivors.
        var teamACount = pending.Setup.TeamA.Count;
        // Drops are rolled while the battle is still pending, because RollDrops throws outside the
        // Battle phase or once pending is null; a second call returns the same rolled list.
        var drops = RollDrops(result);
        var modeReport = Extension.Resolve(result);
        if (modeReport is { } grant)
        {
            xp = PartyBattle.Merge(xp, grant.LevelUps);
        }
        var spentPotions = new List<int>();
        // Each potion drunk in the fight is removed from the board, one per event at that hex, and
        // credited to the species of the unit that drank it.
        foreach (var used in result.Events.OfType<PotionUsed>())
        {
            boardItems.RemoveAt(boardItems.FindIndex(item => item is PotionItem && item.At == used.At));
            spentPotions.Add(Party.Find(pending.MonsterIdByUnitId[used.UnitId]).SpeciesId);
        }
        // Clearing these ends the battle: pending stops a second resolve, rolled lets the next
        // battle roll fresh drops, and savingPotions frees those hexes for collecting.
        pending = null;
        rolled = null;
        savingPotions = Array.Empty<Hex>();

        // No survivors on either side counts as a draw even when a winner is reported; otherwise
        // anything short of a Team A win is a loss.
        var outcome = result.SurvivingUnitIds.Count == 0 ? BattleOutcome.Draw
            : result.Winner == Team.A ? BattleOutcome.Win : BattleOutcome.Loss;
        // Mimic fights leave the streak, tank and damage records untouched.
        if (node != NodeKind.Mimic)
        {
            RecordStreak(outcome, LastBattleStats);
            RecordTank(LastBattleStats);
            RecordDamage(LastBattleStats);
        }
        var boss = node == NodeKind.Boss;
        // A mimic win pays elite Bp on a 50% seeded roll, else nothing; other nodes pay their own
        // rate on a win, and any non-win pays 0.
        var bpEarned = outcome == BattleOutcome.Win
            ? node == NodeKind.Mimic
                ? random.MimicBp.Chance(50) ? UpgradeRules.BpFor(NodeKind.Elite, Act) : 0
                : UpgradeRules.BpFor(node, Act)
            : 0;
        BpEarned += bpEarned;

        // A draw costs life only at a boss (2). A loss costs by act, scaled by how much of the
        // encounter survived.
        var hpLost = outcome switch
        {
            BattleOutcome.Win => 0,
            BattleOutcome.Draw => boss ? 2 : 0,
            _ => RunRules.LossHpCost(Act, RunRules.SurvivorsWorth(node, Encounter!.Depth,
                Encounter.Units.Count, result.SurvivingUnitIds.Count(id => id >= teamACount))),
        };
        // Coach sparring applies only when the fight wasn't won and the coach sent help.
        var coachSpars = outcome != BattleOutcome.Win && CoachSentHelp(result);
        var interest = RunRules.Interest(Party.Gold, InterestCapBonus);
        // Interest is computed on the purse before this battle's gold lands. A non-win pays 2
        // consolation gold, except at a mimic or when the coach spars.
        var goldEarned = (outcome == BattleOutcome.Win ? RunRules.WinGold(node, Act)
                : node == NodeKind.Mimic || coachSpars ? 0 : 2)
            + AmuletEffects.GoldPerBattle(Amulets)
            + interest;
        // Life never drops below 0; a win's amulet heal is then capped at 20.
        Hp = Math.Max(0, Hp - hpLost);
        if (outcome == BattleOutcome.Win)
        {
            Hp = Math.Min(20, Hp + AmuletEffects.HpPerWin(Amulets));
        }
        Party.GrantGold(goldEarned);
        // A coach's sparring is paid from the winnings.
        var sparring = coachSpars ? Math.Min(3, Party.Gold) : 0;
        Party.TrySpendGold(sparring);
        // A chest that isn't beaten takes ten percent of your purse.
        var mimicCut = node == NodeKind.Mimic && outcome != BattleOutcome.Win
            ? Math.Min(Party.Gold * 10 / 100, Party.Gold)
            : 0;
        Party.TrySpendGold(mimicCut);

        // Order matters: running out of life ends the run even at a boss, before the boss branches
        // are checked.
        if (Hp == 0)
        {
            EndBattleNode();
            Phase = RunPhase.Lost;
        }
        else if (boss && outcome != BattleOutcome.Win)
        {
            Phase = RunPhase.Placement;
            var deal = CollectorDealOpen;
            CollectorHere = deal is not null && deal.TradeAct == Act;
            DayCareReturns();
            RollVisitor();
        }
        else if (boss)
        {
            EndBattleNode();
            OfferAmulets();
        }
        else
        {
            EndBattleNode();
            if (outcome == BattleOutcome.Win)
            {
                Shop.Restock(Act);
            }
            Phase = RunPhase.OnMap;
        }

        var xpGains = new Dictionary<int, int>();
        // Only monsters still in the party that ended with more experience appear in XpGains.
        foreach (var (id, before) in partyXpBeforeBattle)
        {
            if (Party.Find(id) is { } monster && TotalXp(monster) > before)
            {
                xpGains[id] = TotalXp(monster) - before;
            }
        }
        return new BattleReport(outcome, hpLost, goldEarned, xp, drops, spentPotions, sparring,
            modeReport, interest)
        {
            XpGains = xpGains,
            Bp = bpEarned,
            MimicLoss = mimicCut,
        };
    }

    // Every experience point this monster carries: what it took to reach its level plus what's banked above it.
    private int TotalXp(OwnedMonster monster) => Party.Progression.XpToReach(monster.Level) + monster.Xp;
    /// <summary>
    /// The scripted win behind the always-win dev toggle. When no battle can start, returns that
    /// refusal and leaves <paramref name="report"/> null. Otherwise synthesizes a
    /// <see cref="BattleResult"/> with one <see cref="UnitDied"/> per enemy and hands it to the
    /// ordinary <see cref="ResolveBattle"/>, so the toggle rides every system the real outcome reaches.
    /// </summary>
    public IntentResult DevResolveAsWin(out BattleReport? report)
    {
        BattleReport? got = null;
        // The report is passed out through a local because the journaled lambda can't assign the
        // out parameter directly.
        IntentResult result = Journal.Intent(nameof(DevResolveAsWin), () => DevResolveAsWinCore(out got));
        report = got;
        return result;
    }
    private IntentResult DevResolveAsWinCore(out BattleReport? report)
    {
        report = null;
        var battle = TryStartBattle(out var refused);
        if (battle is null)
        {
            return refused;
        }

        var teamA = battle.Setup.TeamA.Count;
        // Every Team A unit counts as a survivor, and enemy unit ids follow Team A's, so enemy i
        // dies as unit teamA + i.
        var ids = Enumerable.Range(0, teamA).ToArray();
        var events = Enumerable.Range(0, battle.Setup.TeamB.Count)
            .Select(i => (BattleEvent)new UnitDied(i, teamA + i)).ToArray();
        report = ResolveBattle(new BattleResult(Team.A, 0, ids, events));
        return IntentResult.Done;
    }
    /// <summary>
    /// Dev: jump <see cref="Act"/> ahead — a fresh map, the cursor on its first node, the depth set
    /// to that node's, no live fight.
    /// </summary>
    public void DevJumpToAct(int act) => Journal.Call(nameof(DevJumpToAct), () => DevJumpToActCore(act), act);
    private void DevJumpToActCore(int act)
    {
        Act = Math.Max(1, act);
        // Floor 1 must hold exactly one node; Single throws otherwise.
        Map = MapGenerator.Generate(Act, Mode.MapShapeFor(Act), random.Map(Act));
        nodeEncounters.Clear();
        visited.Clear();
        CurrentNode = Map.NodesOnFloor(1).Single();
        visited.Add(CurrentNode.Id);
        // Each earlier act spans its ordinary floors plus one; act 3 with 10 ordinary floors
        // starts at depth 23.
        Depth = ((Act - 1) * (Mode.MapShapeFor(Act).OrdinaryFloors + 1)) + 1;
        LastBattleFormation = null;
        Encounter = null;
        Enemy = null;
        EnemyMatch = null;
        Phase = RunPhase.OnMap;
    }
    /// <summary>
    /// Dev: adds <paramref name="amount"/> Hp, floored at 1 so it can't kill outright.
    /// </summary>
    public void DevGrantHp(int amount) => Journal.Call(nameof(DevGrantHp), () => { Hp = Math.Max(1, Hp + amount); }, amount);
    /// <summary>
    /// Dev: grants one amulet drawn by rarity from the seeded deck (<c>random.Amulets</c>) and
    /// says which one came out.
    /// </summary>
    public AmuletSpec DevGrantAmulet() => Journal.Call(nameof(DevGrantAmulet), DevGrantAmuletCore);
    private AmuletSpec DevGrantAmuletCore()
    {
        var amulet = DrawAmulets(count: 1, random.Amulets)[0];
        GrantAmulet(amulet.Id);
        return amulet;
    }

    internal void GrantAmulet(string id)
    {
        var spec = amuletPool.Single(a => a.Id == id);
        // amuletOrder records first acquisition only, so duplicates raise the count without
        // reordering.
        if (!amuletCounts.ContainsKey(spec.Id))
        {
            amuletOrder.Add(spec.Id);
        }
        amuletCounts[spec.Id] = amuletCounts.GetValueOrDefault(spec.Id) + 1;
    }

    /// <summary>
    /// <paramref name="count"/> distinct amulets drawn by rarity from everything the run is open
    /// to this act, in the seeded deck's order; fewer when fewer amulets qualify.
    /// </summary>
    private IReadOnlyList<AmuletSpec> DrawAmulets(int count, DeterministicRandom rng)
    {
        var candidates = amuletPool.Where(a => a.FromAct <= Act).ToList();
        var picked = new List<AmuletSpec>(count);
        // Drawn without replacement, so picks are distinct; stops early when candidates run out.
        while (picked.Count < count && candidates.Count > 0)
        {
            var weights = candidates.Select(a => RunRules.AmuletWeight(a.Rarity)).ToArray();
            // Weighted pick: with weights 5, 3, 1 a roll of 6 skips the first (6 → 1) and lands on
            // the second.
            var roll = rng.NextInt(weights.Sum());
            var i = 0;
            while (roll >= weights[i])
            {
                roll -= weights[i];
                i++;
            }
            picked.Add(candidates[i]);
            candidates.RemoveAt(i);
        }
        return picked;
    }

    private void EndBattleNode()
    {
        Encounter = null;
        Enemy = null;
        EnemyMatch = null;
    }

    /// <summary>
    /// Three distinct amulets drawn by rarity, offered after a boss win. The pick ends the act,
    /// and the shop restocks afterwards.
    /// </summary>
    private void OfferAmulets()
    {
        restockAfterPicks = true;
        pickEndsAct = true;
        Offers = DrawAmulets(count: 3, random.Amulets).Select(a => new AmuletOffer(a.Id)).ToArray();
        Phase = RunPhase.Picking;
    }

    /// <summary>
    /// Closes the offer page and starts the next act when that page was the act-ending choice.
    /// Otherwise the road simply resumes.
    /// </summary>
    private void FinishPick()
    {
        Offers = null;
        if (pickEndsAct)
        {
            pickEndsAct = false;
            StartNextAct();
        }
        else
        {
            Phase = RunPhase.OnMap;
        }
        // The restock runs after StartNextAct, so it uses the new act's number.
        if (restockAfterPicks)
        {
            restockAfterPicks = false;
            Shop.Restock(Act);
        }
    }

    /// <summary>
    /// The next act — a fresh map, the cursor off the map. A standing <see cref="CollectorDealOpen"/>
    /// survives unless its trade act has passed.
    /// </summary>
    private void StartNextAct()
    {
        Act++;
        // A deal that came due and never got traded has lost its chance.
        var deal = CollectorDealOpen;
        // A deal survives through its trade act and is dropped only once the act moves past it.
        if (deal is not null && Act > deal.TradeAct)
        {
            CollectorDealOpen = null;
        }
        Map = MapGenerator.Generate(Act, Mode.MapShapeFor(Act), random.Map(Act));
        nodeEncounters.Clear();
        CurrentNode = null;
        visited.Clear();
        Phase = RunPhase.OnMap;
    }

    private static IntentResult Wrong() => IntentResult.Refused(WrongPhaseReason);

    /// <summary>A granted TM the mode refuses is a content bug, and a reward already paid for
    /// must not vanish quietly.</summary>
    private static void RequireGrantAccepted(IntentResult result)
    {
        if (!result.Ok)
        {
            throw new InvalidOperationException("A TM grant was refused: " + result.Reason);
        }
    }
    /// <summary>
    /// How many battles have run the damage counter so far.
    /// </summary>
    public int DamageCounterBattles { get; private set; }

    /// <summary>
    /// The species id the run's damage counter drives, or null when nothing has been nominated.
    /// The nominated monster's species while it is still in the party; otherwise the recorded species.
    /// </summary>
    public int? DamageSpeciesId
    {
        get
        {
            if (damageMonsterId is { } id && Party.Find(id) is { } runner)
            {
                return runner.SpeciesId;
            }
            return damageSimSpecies is { } sim ? catalog.BySimId(sim).Id : null;
        }
    }

    /// <summary>The damage counter owed at <paramref name="depth"/>, or null when it has no rank
    /// there or no species is nominated.</summary>
    internal DamageCounter DamageCounterAt(int depth)
    {
        // Counts battles already run plus the remaining depth to the target; a target depth below
        // Depth lowers the count.
        var rank = RunRules.DamageCounters(Act, DamageCounterBattles + depth - Depth);
        // Returns null, despite the non-nullable type, when no rank is due or no species is
        // nominated.
        return rank > 0 && DamageSpeciesId is { } species ? new DamageCounter(species, rank) : null!;
    }

    /// <summary>From act 50 on each battle runs the counter another battle. The fighter that dealt
    /// the most is nominated (lower monster id breaks the tie); a battle that dealt no damage
    /// nominates nothing.</summary>
    private void RecordDamage(IReadOnlyList<FighterStats> fighters)
    {
        // The battle counter grows only from act 50, but the nominee is updated in every act.
        if (Act >= 50) { DamageCounterBattles++; }
        if (fighters.Where(f => f.Dealt > 0).OrderByDescending(f => f.Dealt).ThenBy(f => f.MonsterId).FirstOrDefault() is { } top)
        {
            damageMonsterId = top.MonsterId;
            damageSimSpecies = top.SpeciesId;
        }
    }

    private JsonObject? WriteDamage() =>
        damageMonsterId is { } id && damageSimSpecies is { } sim
            ? new JsonObject { ["monster"] = id, ["species"] = sim }
            : null;

    private void ReadDamage(JsonObject state)
    {
        DamageCounterBattles = Math.Max(0, SaveJson.Int(state, "damageCounterBattles", 0));
        damageMonsterId = null;
        damageSimSpecies = null;
        // A saved species the catalog doesn't know is dropped, leaving no nominee, rather than
        // failing the load.
        if (SaveJson.Obj(state, "damage") is { } record && SaveJson.Str(record, "species") is { } sim)
        {
            try
            {
                catalog.BySimId(sim);
            }
            catch (KeyNotFoundException)
            {
                return;
            }
            // The monster id may no longer be in the party; DamageSpeciesId then falls back to the
            // recorded species.
            damageMonsterId = SaveJson.Int(record, "monster", -1);
            damageSimSpecies = sim;
        }
    }

    /// <summary>
    /// Set when the day-care is open on this node.
    /// </summary>
    public bool DayCareHere { get; private set; }

    /// <summary>
    /// The day-care belongs on a boss node, in a mode that has one.
    /// </summary>
    private bool DayCareBelongsHere => Mode.HasDayCare && CurrentNode?.Kind == NodeKind.Boss;

    /// <summary>
    /// The other monsters in the party that share a type with <paramref name="monsterId"/>.
    /// </summary>
    public IReadOnlyList<OwnedMonster> DayCareMates(int monsterId)
    {
        var leaver = Party.Find(monsterId);
        if (leaver is null)
        {
            return [];
        }
        var species = catalog.ById(leaver.SpeciesId);
        return Party.Monsters.Where(m => m.Id != monsterId && Shares(catalog.ById(m.SpeciesId), species)).ToArray();
    }

    /// <summary>
    /// Any overlap between the two species' types counts; a species without a second type matches
    /// on its first alone.
    /// </summary>
    private static bool Shares(Species a, Species b) =>
        a.Type1 == b.Type1 || a.Type1 == b.Type2 || a.Type2 is { } type2 && (type2 == b.Type1 || type2 == b.Type2);

    public IntentResult CanLeaveAtDayCare(int monsterId)
    {
        if (Phase != RunPhase.Placement)
        {
            return Wrong();
        }
        if (!DayCareHere)
        {
            return IntentResult.Refused(NoDayCareReason);
        }
        if (Party.Find(monsterId) is null)
        {
            return IntentResult.Refused("That monster is not in your party.");
        }
        // The last monster can't leave, so the party never empties.
        if (Party.Monsters.Count == 1)
        {
            return IntentResult.Refused(DayCareLastMonsterReason);
        }
        return DayCareMates(monsterId).Count == 0 ? IntentResult.Refused(NoTypeMateReason) : IntentResult.Done;
    }

    /// <summary>
    /// Leaves <paramref name="monsterId"/> at the day-care: it leaves the party and each of its
    /// type-mates is awarded experience. Every level-up rides out in <paramref name="levelUps"/>.
    /// </summary>
    public IntentResult LeaveAtDayCare(int monsterId, out IReadOnlyList<LevelUp> levelUps)
    {
        var ups = (IReadOnlyList<LevelUp>)Array.Empty<LevelUp>();
        IntentResult result = Journal.Intent(nameof(LeaveAtDayCare), () =>
        {
            var ready = CanLeaveAtDayCare(monsterId);
            if (!ready.Ok)
            {
                return ready;
            }
            var mates = DayCareMates(monsterId).Select(m => m.Id).ToArray();
            // The fare is computed before release, while the leaver's level is still readable;
            // mates are known to be non-empty, so the split never divides by zero.
            var fare = DayCareXpPerMate(Party.Find(monsterId)!.Level, mates.Length);
            var released = Party.Release(monsterId);
            if (released.Ok)
            {
                var gained = new List<LevelUp>();
                foreach (var mate in mates)
                {
                    // Every mate receives the same fare; only mates that actually level up are
                    // reported.
                    var by = Party.AwardXp(mate, fare);
                    if (by > 0)
                    {
                        gained.Add(new LevelUp(mate, by));
                    }
                }
                ups = gained;
            }
            return released;
        }, monsterId);
        levelUps = ups;
        return result;
    }

    /// <summary>
    /// A mate's experience: below <see cref="LateStreakAct"/> the flat day-care amount, from then on
    /// 80% of the leaver's level cost, split evenly among the mates.
    /// </summary>
    private int DayCareXpPerMate(int level, int mateCount) =>
        Act < LateStreakAct
            ? Party.Progression.DayCareXp
            : Party.Progression.XpToReach(level) * 80 / 100 / mateCount;

    /// <summary>Dev: opens the day-care on the current Placement.</summary>
    public void DevSummonDayCare() => Journal.Call(nameof(DevSummonDayCare), () => { if (Phase == RunPhase.Placement) { DayCareHere = true; } });

    internal void RollDayCare() => DayCareHere = DayCareBelongsHere;

    /// <summary>
    /// Re-opened only during Placement, which covers a boss retry.
    /// </summary>
    private void DayCareReturns() => DayCareHere = Phase == RunPhase.Placement && DayCareBelongsHere;

    /// <summary>
    /// Loose items on the board.
    /// </summary>
    public IReadOnlyList<BoardItem> BoardItems => boardItems;
    /// <summary>The battle's drops: a stone where an evolved enemy fell (once per node); on an elite
    /// win a TM, an amulet and a boost, each on a death site; then the mode's own. Rolled once per
    /// battle, each drop granted as it is rolled.</summary>
    public IReadOnlyList<BoardItem> RollDrops(BattleResult result) => Journal.Call(nameof(RollDrops), () => RollDropsCore(result));
    private IReadOnlyList<BoardItem> RollDropsCore(BattleResult result)
    {
        if (Phase != RunPhase.Battle || pending is null)
        {
            throw new InvalidOperationException($"No battle to roll drops for in phase {Phase}.");
        }
        // Drops are rolled and granted once per battle; later calls return the same list without
        // granting again.
        if (rolled is not null)
        {
            return rolled;
        }
        // Hexes whose potions were drunk this fight are remembered, so Collect can't pick those
        // potions up before the battle resolves.
        savingPotions = result.Events.OfType<PotionUsed>().Select(u => u.At).ToArray();
        var sites = DeathSites.Of(pending.Setup, result.Events);
        var drops = new List<BoardItem>();
        var deadSpecies = sites.Select(d => Encounter!.Units[d.EnemyIndex].SpeciesId).ToArray();
        // The stone roll is spent once per node, whether or not a stone drops, so a rematch can't
        // roll again.
        if (deadSpecies.Any(id => catalog.ById(id).Stage > 0) && !stoneRolledAtNode)
        {
            stoneRolledAtNode = true;
            if (offers.StoneDrop(deadSpecies, random.Drops, Start.StoneDropChancePercent) is (var forDeath, var type))
            {
                var at = sites[forDeath];
                drops.Add(new StoneItem(at.At, at.Tick, type));
            }
        }
        if (CurrentNode.Kind == NodeKind.Elite && sites.Count > 0)
        {
            // The TM goes to the last enemy to fall and the amulet to the first; ties on tick
            // break by enemy index.
            var lastToFall = sites.OrderBy(d => d.Tick).ThenBy(d => d.EnemyIndex).Last();
            drops.Add(new TmItem(lastToFall.At, lastToFall.Tick, offers.Tm(Act + 1, random.Drops, Party).TmId));
            var firstToFall = sites.OrderBy(d => d.Tick).ThenBy(d => d.EnemyIndex).First();
            drops.Add(new AmuletItem(firstToFall.At, firstToFall.Tick, DrawAmulets(count: 1, random.Amulets)[0].Id));
            // A boost drops on a seeded death site.
            var at = sites[random.Boosts.NextInt(sites.Count)];
            drops.Add(BoostRules.Draw(random.Boosts, at.At, at.Tick));
        }
        Extension.AddDrops(result, sites, drops);
        // Each drop is granted to the party right away; the board list is left untouched by this
        // method.
        foreach (var drop in drops)
        {
            Grant(drop);
        }
        rolled = drops.ToArray();
        return rolled;
    }

    /// <summary>
    /// Picks up the items at <paramref name="at"/>. During a battle the potions saving that hex
    /// this fight stay put.
    /// </summary>
    public IntentResult Collect(Hex at) => Journal.Intent(nameof(Collect), () => CollectCore(at), at);
    private IntentResult CollectCore(Hex at)
    {
        if (Phase == RunPhase.Lost)
        {
            return Wrong();
        }
        var here = boardItems.Where(item => item.At == at).ToList();
        if (here.Count == 0)
        {
            return IntentResult.Refused(NothingHereReason);
        }
        // Items this fight's drunk potions still stand for are skipped first; items past that
        // count are collected.
        var saved = Phase == RunPhase.Battle ? savingPotions.Count(hex => hex == at) : 0;
        if (saved >= here.Count)
        {
            return IntentResult.Refused(PotionSavesThisFightReason);
        }
        foreach (var item in here.Skip(saved))
        {
            Grant(item);
            boardItems.Remove(item);
        }
        return IntentResult.Done;
    }

    private void Grant(BoardItem item)
    {
        switch (item)
        {
            case StoneItem stone:
                Party.GrantStones(stone.Type, 1);
                return;
            case TmItem tm:
                RequireGrantAccepted(Party.GrantTm(tm.TmId));
                return;
            case AmuletItem amulet:
                GrantAmulet(amulet.AmuletId);
                return;
            case PotionItem:
                Party.GrantPotion();
                return;
            case VitaminItem vitamin:
                Party.GrantVitamin(vitamin.Kind);
                return;
            case EtherItem ether:
                Party.GrantEther(ether.Kind);
                return;
            case RareCandyItem:
                Party.GrantRareCandy();
                return;
        }
        // Item kinds not listed above go to the mode's extension; an item nobody takes throws.
        if (!Extension.Grant(item))
        {
            throw new InvalidOperationException($"Nothing in {Mode} mode takes {item}.");
        }
    }

    public IntentResult DrinkPotion() => Journal.Intent(nameof(DrinkPotion), DrinkPotionCore);
    private IntentResult DrinkPotionCore()
    {
        var ready = CanDrinkPotion();
        if (ready.Ok)
        {
            Party.TakePotion();
            Hp = Math.Min(20, Hp + 2);
        }
        return ready;
    }

    public IntentResult CanDrinkPotion()
    {
        if (Phase is not (RunPhase.OnMap or RunPhase.Placement))
        {
            return Wrong();
        }
        if (Party.Potions == 0)
        {
            return IntentResult.Refused("You have no Potion.");
        }
        return Hp >= 20 ? IntentResult.Refused(FullHpReason) : IntentResult.Done;
    }

    public IntentResult PlacePotion(Hex at) => Journal.Intent(nameof(PlacePotion), () => PlacePotionCore(at), at);
    private IntentResult PlacePotionCore(Hex at)
    {
        var ready = CanPlacePotion(at);
        if (ready.Ok)
        {
            Party.TakePotion();
            boardItems.Add(new PotionItem(at, 0));
        }
        return ready;
    }

    public int PotionCtrlDrop => Math.Min(3, Party.Potions);

    public IntentResult CanPlacePotion(Hex at)
    {
        if (Phase is not (RunPhase.OnMap or RunPhase.Placement))
        {
            return Wrong();
        }
        if (Party.Potions == 0)
        {
            return IntentResult.Refused("You have no Potion.");
        }
        if (!BoardGeometry.IsInside(at))
        {
            return IntentResult.Refused(OffBoardReason);
        }
        // Potions stack on any hex; any other item on the hex blocks placing one there.
        return boardItems.Any(item => item.At == at && item is not PotionItem)
            ? IntentResult.Refused(HexTakenReason)
            : IntentResult.Done;
    }

    public int PotionsAt(Hex at) => boardItems.Count(item => item.At == at && item is PotionItem);
}
