using System;
using System.Collections.Generic;
using System.Linq;
using MonsterChess.Content;
using MonsterChess.Meta.Boosts;
using MonsterChess.Meta.Modes;
using MonsterChess.Meta.Saves;
using MonsterChess.Sim.Battle;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Meta.Run;

/// <summary>The run as a state machine: OnMap -> Placement -> Battle -> (Picking -> OnMap)*, until
/// a loss ends the run. Methods that the current <see cref="Phase"/> forbids refuse with the
/// wrong-phase result untouched; <see cref="Travel"/> and <see cref="Pick"/> refuse with a named
/// reason. Every public attempt is one journal intent.</summary>
public sealed partial class RoguelikeRun : IRunMode
{
	/// <summary>Grants the start's opening loadout and its amulets known to the pool, all from the one
	/// loadout rng.</summary>
	private void ApplyStart()
	{
		// Every loadout draw comes from this one rng in loadout order. Reordering the lines or the
		// grants changes which items a seed produces.
		var rng = random.Loadout();
		foreach (var line in Start.Loadouts)
			switch (line.Item)
			{
				case LoadoutItem.RandomTm:
					foreach (var tmId in LoadoutTms(line.Count, rng))
						RequireGrantAccepted(Party.GrantTm(tmId));
					break;
				case LoadoutItem.RandomStone:
					GrantLoadoutStones(line.Count, rng);
					break;
				default:
					for (var i = 0; i < line.Count; i++)
						GrantLoadoutItem(line.Item, rng);
					break;
			}
		// Start amulets that are not in the amulet pool are skipped rather than granted.
		foreach (var id in Start.Amulets.Where(id => amuletPool.Any(a => a.Id == id)))
			GrantAmulet(id);
	}

	private void GrantLoadoutItem(LoadoutItem item, DeterministicRandom rng)
	{
		switch (item)
		{
			case LoadoutItem.Potion:
				Party.GrantPotion();
				break;
			case LoadoutItem.Pokeball or LoadoutItem.GreatBall or LoadoutItem.UltraBall or LoadoutItem.PremierBall:
				var ball = Extension.LoadoutBall(item);
				// An item the extension maps to no ball grants nothing.
				if (ball is not null) Grant(ball);
				break;
			case LoadoutItem.Vitamin:
				var vitamins = Enum.GetValues<Vitamin>();
				// Draws uniformly over every declared Vitamin value.
				Party.GrantVitamin(vitamins[rng.NextInt(vitamins.Length)]);
				break;
			case LoadoutItem.Ether:
				Party.GrantEther(EtherKind.Ether);
				break;
			case LoadoutItem.MaxEther:
				Party.GrantEther(EtherKind.Max);
				break;
		}
	}

	/// <summary>Loadout stones, one at a time, each of a type suiting the party as it stands.</summary>
	private void GrantLoadoutStones(int count, DeterministicRandom rng)
	{
		for (var i = 0; i < count; i++)
			Party.GrantStones(offers.StoneTypes(Party, 1, rng)[0], 1);
	}

	/// <summary>Random Tm ids for the party's final forms, drawn tier by tier up to <paramref name="count"/>.</summary>
	private IReadOnlyList<string> LoadoutTms(int count, DeterministicRandom rng)
	{
		// Distinct keeps species shared across the party from being weighted more than once in the
		// pool.
		var finals = Party.Monsters.SelectMany(m => FinalForms(m.SpeciesId)).Distinct().ToArray();
		var chosen = new List<string>(count);
		Pick(t => t.Tier == 1);
		Pick(t => t.Tier == 2);
		Pick(t => t.Tier == 3);
		return chosen;

		void Pick(Func<TmSpec, bool> tierWanted)
		{
			// At most one Tm is drawn per tier, so no more than three come back even when count is
			// larger. A count of 0 yields none.
			if (chosen.Count >= count) return;
			// A Tm with no Learner fits any party; otherwise its Learner must be one of the final
			// forms.
			var pool = Tms.Specs.Where(t => tierWanted(t) && finals.Any(id => t.Learner == null || id == t.Learner)).ToArray();
			// A tier with no fitting Tm is skipped without consuming a draw from the rng.
			if (pool.Length == 0) return;
			var tm = pool[rng.NextInt(pool.Length)];
			chosen.Add(tm.Id);
		}
	}

	/// <summary>The final forms a species' evolution line ends in.</summary>
	private IEnumerable<int> FinalForms(int speciesId)
	{
		var species = catalog.ById(speciesId);
		// A species with no evolutions is its own final form. Branching lines can repeat a final
		// form, which the caller removes with Distinct.
		return species.Evolutions.Count == 0 ? [speciesId] : species.Evolutions.SelectMany(step => FinalForms(step.TargetId));
	}

	/// <summary>The nodes the run can travel to next: the current node's successors, or the first
	/// floor before any travel.</summary>
	public IReadOnlyList<MapNode> ReachableNodes() => CurrentNode is { } node
		? node.Next.Select(Map.Node).ToArray()
		: Map.NodesOnFloor(1);

	/// <summary>The preview of a node within <see cref="GameMode.PreviewSteps"/>: how many monsters,
	/// the shown level, the reward gold, and the distinct element types of the species on offer. Null
	/// when the node is not reachable within those steps.</summary>
	public BattlePreview? Preview(int nodeId)
	{
		// A node beyond the preview range gets no preview and rolls no encounter.
		if (StepsTo(nodeId) is not { } steps) return null;
		var node = Map.Node(nodeId);
		// Steps count from 1 for the next node, which is fought at the current Depth. With Depth 3
		// and 2 steps, the roll uses depth 4.
		var encounter = EncounterAt(node, Depth + steps - 1);
		var elements = encounter.Units.Select(u => catalog.ById(u.SpeciesId))
			.SelectMany(s => s.Type2 is { } type2 ? new[] { s.Type1, type2 } : new[] { s.Type1 })
			.Distinct()
			.ToArray();
		return new(encounter.Units.Count, encounter.ShownLevel,
			RunRules.WinGold(node.Kind, Act) + AmuletEffects.GoldPerBattle(Amulets), elements);
	}

	/// <summary>The near-future breadth-first walk: a node's steps are its distance from the current node;
	/// null when unreachable within <see cref="GameMode.PreviewSteps"/>.</summary>
	private int? StepsTo(int nodeId)
	{
		var frontier = ReachableNodes();
		for (var step = 1; step <= Mode.PreviewSteps; step++)
		{
			// A node is reported at the first step where it appears, which is its shortest
			// distance.
			if (frontier.Any(n => n.Id == nodeId)) return step;
			// Ids are de-duplicated before they are mapped to nodes, so a node reached along two
			// paths is kept once.
			frontier = frontier.SelectMany(n => n.Next).Distinct().Select(Map.Node).ToArray();
		}
		return null;
	}

	/// <summary>The node's saved encounter, else the deterministic roll, saved for the node.
	/// <paramref name="depth"/> is 0-based.</summary>
	private Encounter EncounterAt(MapNode node, int depth)
	{
		if (!nodeEncounters.TryGetValue(node.Id, out var encounter))
		{
			if (node.Kind == NodeKind.Mimic) encounter = MimicEncounterAt(node);
			else
			{
				var strongWild = node.Kind == NodeKind.Wild && RunRules.StrongWildFloor(node.Floor, Act, Mode.MapShapeFor(Act));
				if (LureDepth is { } lureDepth && depth >= lureDepth && node.Kind == NodeKind.Wild)
					encounter = generator.Lured(node.Kind, Mode.EnemyDepth(depth), Act, random.NodeEncounter(Act, node.Id), MapAt(node), strongWild);
				else
					encounter = generator.Generate(node.Kind, Mode.EnemyDepth(depth), Act, random.NodeEncounter(Act, node.Id), Mythicals.Allows(Act) ? Mode.MythicalBossChancePercent(Act) : 0,
						RunRules.IsOpeningFight(Act, depth) ? new Opening(StarterId, depth == 0) : null, StreakCounterNow(node.Kind), TankCounterAt(depth), RunRules.ShinyChance(AmuletEffects.ShinyChance(Amulets)), MapAt(node), RollHerd(node), DamageCounterAt(depth), strongWild);
				// The late-act level bonus rides every rolled, non-mimic encounter.
				encounter = Shown(encounter);
			}
			// A tier-7 species in the encounter marks the act's mythical as seen.
			if (encounter.Units.Any(u => Party.Tiers.TryGetValue(u.SpeciesId, out var tier) && tier == 7))
				Mythicals.Saw(Act);
			// Caching the roll per node keeps a preview and the later travel on the same
			// encounter, and makes the mythical mark fire once per node.
			nodeEncounters[node.Id] = encounter;
		}
		return encounter;
	}

	/// <summary>The late-act level bonus on a rolled encounter. Mimics, whose levels are the party's,
	/// never take it.</summary>
	private Encounter Shown(Encounter encounter) => encounter with { LevelBonus = RunRules.LateActLevels(Act) };

	private Encounter MimicEncounterAt(MapNode node)
	{
		var units = LastBattleFormation ?? LegacyMimicFallback();
		// Mirrors each recorded row onto the enemy's side as 7 minus the row, so row 1 becomes row
		// 6 and row 7 becomes row 0; the column is kept.
		var rows = units.Select(u => new EncounterUnit(u.SpeciesId, u.Column, 7 - u.Row, u.Giant, u.Moves, Shiny: u.Shiny)).ToArray();
		// An empty formation falls back to level 1, since Max over no units would throw.
		return new(NodeKind.Mimic, Depth, units.Count == 0 ? 1 : units.Max(u => u.Level), Array.Empty<ElementType>(), rows);
	}

	private void BuildEnemy()
	{
		if (CurrentNode!.Kind == NodeKind.Mimic) { EnemyMatch = null; Enemy = generator.BuildMimic(LastBattleFormation ?? LegacyMimicFallback()); }
		else { EnemyMatch = MatchFor(Encounter!); Enemy = generator.Build(Encounter!, Act, EnemyMatch); }
	}

	/// <summary>The strength match between the last battle's formation and the encounter; null when
	/// the encounter kind has no match target or no formation is recorded.</summary>
	private MatchFactors? MatchFor(Encounter encounter)
	{
		// An empty recorded formation counts as no formation, so the enemy is built unmatched.
		if (RunRules.MatchTarget(encounter.Kind, Act) is not { } target || LastBattleFormation is not { Count: > 0 } mine) return null;
		// The probe is built with identity factors, so the match compares against the encounter's
		// unscaled stats.
		var probe = generator.Build(encounter, Act, MatchFactors.Identity);
		return StrengthMatch.Factors(
			mine.Select(u => u.Stats).ToArray(), probe.Select(p => p.Spec.Stats).ToArray(), target);
	}

	/// <summary>The current board as a mimic formation, for when no battle formation is recorded.</summary>
	private IReadOnlyList<MimicUnit> LegacyMimicFallback() => Party.Board.Select(entry =>
	{
		var monster = Party.Find(entry.Value);
		return new MimicUnit(monster.SpeciesId, monster.Level, monster.Moves, Array.Empty<int>(),
			PartyBattle.UnitSpecFor(Party, monster, Amulets).Stats, monster.Giant, monster.Shiny, entry.Key.Column, entry.Key.Row);
	}).ToArray();

	public IntentResult Travel(int nodeId)
		=> Journal.Intent("Travel", () => TravelCore(nodeId), nodeId);

	private IntentResult TravelCore(int nodeId)
	{
		// Travel is allowed only from the map; other phases get the wrong-phase result and nothing
		// changes.
		if (Phase != RunPhase.OnMap) return Wrong();
		var node = ReachableNodes().FirstOrDefault(n => n.Id == nodeId);
		if (node is null) return IntentResult.Refused(UnreachableReason);
		CurrentNode = node;
		visited.Add(node.Id);
		// Arriving at a new node clears the stone roll flag for that node.
		stoneRolledAtNode = false;
		// The encounter is rolled before Depth is incremented, so the first travel rolls at depth
		// 0. This matches the depth that Preview used for a 1-step node.
		Encounter = EncounterAt(node, Depth);
		// Reaching a lured encounter spends the lure; other nodes' lured encounters are dropped.
		if (Encounter.Units.Any(u => u.Lured))
		{
			LureDepth = null;
			// The matching keys are copied to a list first, because entries are removed from
			// nodeEncounters while they are being walked.
			foreach (var staleId in nodeEncounters.Where(kv => kv.Key != node.Id && kv.Value.Units.Any(u => u.Lured)).Select(kv => kv.Key).ToList())
				nodeEncounters.Remove(staleId);
		}
		BuildEnemy();
		// Depth advances only after the enemy is built for the encounter at the old depth.
		Depth++;
		// The visitors are rolled after the phase becomes Placement, one after another in this
		// order.
		Phase = RunPhase.Placement;
		RollTrader();
		RollSeller();
		RollTmSeller();
		RollTutor();
		RollCollector();
		RollNaturalist();
		RollDayCare();
		RollBenchSeller();
		RollRancher();
		RollVisitor();
		return IntentResult.Done;
	}

	/// <summary>The shop is open on the map and during placement.</summary>
	private bool CanShop => Phase is RunPhase.OnMap or RunPhase.Placement;

	public IntentResult BuyItem(int slot, out BoardItem? bought)
	{
		BoardItem? got = null;
		// A lambda cannot capture an out parameter, so the bought item passes through a local.
		var result = Journal.Intent("BuyItem", () => BuyItemCore(slot, out got), slot);
		bought = got;
		return result;
	}

	private IntentResult BuyItemCore(int slot, out BoardItem? bought)
	{
		bought = null;
		if (!CanShop) return Wrong();
		var result = Shop.BuyItem(slot, out bought);
		if (result.Ok) Grant(bought!);
		return result;
	}

	public IntentResult Learn(int monsterId, string spellId, int slot)
		=> Journal.Intent("Learn", () => Phase is RunPhase.Lost ? Wrong() : Party.Learn(monsterId, spellId, slot), monsterId, spellId, slot);

	public IntentResult SwapMoves(int monsterId, int a, int b)
		=> Journal.Intent("SwapMoves", () => Phase is RunPhase.Lost ? Wrong() : Party.SwapMoves(monsterId, a, b), monsterId, a, b);

	public IntentResult ArrangeInventory(int from, int to)
		=> Journal.Intent("ArrangeInventory", () => Phase is RunPhase.Lost ? Wrong() : Party.ArrangeInventory(from, to), from, to);

	public IntentResult SortInventory(IReadOnlyList<string> present)
		=> Journal.Intent("SortInventory", () => Phase is RunPhase.Lost ? Wrong() : Party.SortInventory(present), string.Join("|", present));

	public IntentResult LearnTm(int monsterId, string tmId, int slot)
		=> Journal.Intent("LearnTm", () => Phase is RunPhase.Lost ? Wrong() : Party.LearnTm(monsterId, tmId, slot), monsterId, tmId, slot);

	public IntentResult UseVitamin(int monsterId, Vitamin kind)
		=> Journal.Intent("UseVitamin", () => Phase is RunPhase.Lost ? Wrong() : Party.UseVitamin(monsterId, kind), monsterId, kind);

	public IntentResult UseEther(int monsterId, EtherKind kind, int slot)
		=> Journal.Intent("UseEther", () => Phase is RunPhase.Lost ? Wrong() : Party.UseEther(monsterId, kind, slot), monsterId, kind, slot);

	public IntentResult SellVitamin(Vitamin kind)
		=> Journal.Intent("SellVitamin", () => Phase is RunPhase.Lost ? Wrong() : Party.SellVitamin(kind), kind);

	public IntentResult SellEther(EtherKind kind)
		=> Journal.Intent("SellEther", () => Phase is RunPhase.Lost ? Wrong() : Party.SellEther(kind), kind);

	public IntentResult UseRareCandy(int monsterId)
		=> Journal.Intent("UseRareCandy", () => Phase is RunPhase.Lost ? Wrong() : Party.UseRareCandy(monsterId), monsterId);

	public IntentResult SellRareCandy()
		=> Journal.Intent("SellRareCandy", () => Phase is RunPhase.Lost ? Wrong() : Party.SellRareCandy());

	/// <summary>Rerolls the shop's offers.</summary>
	public IntentResult Reroll()
		=> Journal.Intent("Reroll", () => CanShop ? Shop.Reroll() : Wrong());

	public IntentResult Pick(int index)
		=> Journal.Intent("Pick", () => PickCore(index), index);

	private IntentResult PickCore(int index)
	{
		if (Phase != RunPhase.Picking) return Wrong();
		// An out-of-range index is refused before any grant, and the run stays in Picking.
		if (index < 0 || index >= Offers.Count) return IntentResult.Refused(NoSuchOfferReason);
		switch (Offers[index])
		{
			case TmOffer tm:
				RequireGrantAccepted(Party.GrantTm(tm.TmId));
				break;
			case StoneOffer stone:
				Party.GrantStones(stone.Type, stone.Count);
				break;
			case AmuletOffer amulet:
				GrantAmulet(amulet.AmuletId);
				break;
		}
		FinishPick();
		return IntentResult.Done;
	}

	public IntentResult Skip()
		=> Journal.Intent("Skip", () => SkipCore());

	private IntentResult SkipCore()
	{
		if (Phase != RunPhase.Picking) return Wrong();
		FinishPick();
		return IntentResult.Done;
	}

	/// <summary>Validates the placement, prepares the fight with its potions, growth and weather, sends
	/// the node's visitors away and enters <see cref="RunPhase.Battle"/>.</summary>
	/// <param name="result">Why nothing was prepared, else the build's result.</param>
	public PreparedBattle? TryStartBattle(out IntentResult result)
	{
		PreparedBattle? prepared = null;
		result = Journal.Intent("TryStartBattle", () =>
			{
				prepared = TryStartBattleCore(out var refusal);
				// A null battle that came with an Ok result still needs a refusal, so the journal
				// gets "No battle." instead of a success.
				return prepared is null && refusal.Ok ? IntentResult.Refused("No battle.") : refusal;
			});
		return prepared;
	}

	private PreparedBattle? TryStartBattleCore(out IntentResult result)
	{
		if (Phase != RunPhase.Placement)
		{
			result = Wrong();
			return null;
		}
		if (Party.Board.Count == 0)
		{
			result = IntentResult.Refused("Place at least one monster on the board.");
			return null;
		}

		// Over capacity is refused before a battle seed is drawn, so a refused start consumes no
		// randomness.
		if (Party.Board.Count > Party.Limits.BoardCapacity)
		{
			result = IntentResult.Refused(Party.OverCapacityReason);
			return null;
		}

		// The one battle seed feeds both the build and the enemy's growth, so both follow from the
		// same draw.
		var battleSeed = random.NextBattleSeed();
		var coach = RollCoach();
		var prepared = PartyBattle.TryBuild(Party, Enemy!, battleSeed, out result, Amulets, coach, Encounter?.Level ?? 1, Encounter is null ? null : EncounterGenerator.EnemyCopyStats(Encounter, Act, EnemyMatch));
		// A failed build leaves the phase, the visitors and the recorded formation untouched.
		if (prepared is null) return null;
		// Every started non-mimic fight records the formation a later mimic copies.
		if (CurrentNode!.Kind != NodeKind.Mimic) LastBattleFormation = CaptureFormation(prepared);

		// The potions on the board, the enemy's growth from the battle seed, and the weather ride the setup.
		var potions = boardItems.OfType<PotionItem>().Select(p => p.At).ToArray();
		prepared = prepared with
		{
			Setup = prepared.Setup with
			{
				TeamAPotions = potions,
				TeamBGrowth = RollGrowth(battleSeed),
				Weather = Weather,
			},
		};

		pending = prepared;
		rolled = null;
		Extension.BattleStarting();
		savingPotions = Array.Empty<Hex>();
		TraderHere = false;
		SellerLeaves();
		TmSellerLeaves();
		TutorLeaves();
		CollectorLeaves();
		NaturalistLeaves();
		DayCareHere = false;
		BenchSellerHere = false;
		RancherHere = false;
		ClearVisitor();
		// Battle is entered only after the pending battle is stored and every visitor has left.
		Phase = RunPhase.Battle;
		return prepared;
	}

	private MimicUnit[] CaptureFormation(PreparedBattle prepared)
	{
		var units = new MimicUnit[prepared.Setup.TeamA.Count];
		for (var index = 0; index < units.Length; index++)
		{
			var placement = prepared.Setup.TeamA[index];
			// The owned monster behind the placed unit; the stats are the placed ones.
			var monster = Party.Find(prepared.MonsterIdByUnitId[index]);
			// The cast cuts of the monster's filled move slots.
			var cuts = new List<int>();
			// Only filled slots add a cut. The cuts list is therefore packed, and its positions
			// can differ from the slot numbers when an earlier slot is empty.
			for (var slot = 0; slot < 4; slot++)
				if (monster.Moves[slot] is not null) cuts.Add(monster.CastCut(slot));
			units[index] = new MimicUnit(monster.SpeciesId, monster.Level, monster.Moves, cuts, placement.Spec.Stats, monster.Giant, monster.Shiny, placement.Column, placement.Row);
		}
		return units;
	}

	/// <summary>Resolves the finished battle under one journal call.</summary>
	public BattleReport ResolveBattle(BattleResult result)
		=> Journal.Call("ResolveBattle", () => ResolveBattleCore(result));
}
