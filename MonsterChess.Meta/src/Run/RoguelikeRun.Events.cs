/*
 * Resolves the run's random events: drawing which event appears, pricing the giant maker, and
 * carrying out an accepted event. Use is the acceptance path: it stops on a failed check, pays the
 * visitor's gold and HP cost, runs the caller's take action, then settles by recruiting, paying
 * from slots, charging the crafter price, or applying the event's outcomes. ApplyOutcomes walks
 * the outcomes in order, changing party state and appending effect entries to a shared list, which
 * Use wraps in an EventReport. Event draws and outcome rolls all use the random.Events stream.
 */
using MonsterChess.Content;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;

public sealed partial class RoguelikeRun : IRunMode
{
    // -- Events --------------------------------------------------------

    // GiantMaker's stone cost for this target, null when there is no giant-making here.
    public int? GiantMakerPrice(int monsterId)
    {
        var m = Party.Find(monsterId);
        // Returns null for an unknown id, a Ditto, or a monster already at Huge; otherwise the
        // stone count depends on the monster's current giant size.
        return m == null || m.SpeciesId == EncounterGenerator.Ditto || m.Giant == GiantSize.Huge
            ? null
            : RunRules.GiantMakerStones(m.Giant);
    }

    private IntentResult Use(IntentResult check, Action take, out EventReport? report,
        int? givenMonster = null, Location? recruitAt = null)
    {
        report = null;
        // A failed check leaves gold, HP, items and the visitor untouched, and the report stays
        // null.
        if (!check.Ok) return check;
        var def = Visitor; // Visitor clears on acceptance; the closing report reads it before that
        var effects = new List<EventEffect>();
        if (def.Cost is { } cost) // capacity, Stray and flighty-pick refusals were checked up front
        {
            // Cost gold can vary with the act; a zero amount adds no effect entry.
            int gold = cost.GoldAt(Act);
            if (gold > 0) { Party.TrySpendGold(gold); effects.Add(new GoldChanged(-gold)); }
            if (cost.Hp > 0) { Hp -= cost.Hp; effects.Add(new HpChanged(-cost.Hp)); }
        }
        // The caller's action runs after the cost is paid and before the event's grant.
        take();
        // A recruit location replaces every other settlement branch, so the event's listed
        // outcomes are not applied on this path.
        if (recruitAt is { } at)
        {
            int species = def.IsStray ? VisitorSpecies!.Value
                : def.Outcomes.OfType<RecruitOutcome>().Single().SpeciesId;
            int level = RunRules.ShopLevel(Act, Party.Progression);
            RequireGrantAccepted(Party.Recruit(species, level, at, out _, null, false));
            effects.Add(new Recruited(species, level));
        }
        else if (def.Accepts == EventAccepts.Stones) PayFromSlots(def, effects);
        else if (def.Accepts == EventAccepts.Crafter)
        {
            TakeCrafterPrice(effects);
            // Crafter outcomes get no given monster even when the caller passed one.
            ApplyOutcomes(def.Outcomes, effects, null);
        }
        else ApplyOutcomes(def.Outcomes, effects, givenMonster);
        // Clearing comes after every settlement step, so those steps still see the current
        // visitor.
        ClearVisitor();
        report = new EventReport(def.Id, effects);
        return IntentResult.Done;
    }

    // Draws an event allowed in this act, skipping heal-only events at full HP.
    // Draws are de-duplicated until every eligible event has been seen once,
    // then the seen set resets for those events.
    internal EventSpec? DrawEvent()
    {
        var eligible = events.Where(e => e.MinAct <= Act && !IsHealOnlyAtFullHp(e)).ToList();
        if (eligible.Count == 0) return null;
        var fresh = eligible.Where(e => !seenEvents.Contains(e.Id)).ToList();
        // Only the eligible ids are removed, so seen marks on events barred by act or full HP
        // survive the reset.
        if (fresh.Count == 0)
            { seenEvents.ExceptWith(eligible.Select(e => e.Id)); fresh = eligible; }
        var def = DrawWeightedEvent(fresh);
        seenEvents.Add(def.Id);
        return def;
    }

    // From act 15 on the draw is uniform. Before that every event weighs 1, and the
    // stone miner gains one more for each party monster whose species can still evolve.
    private EventSpec DrawWeightedEvent(List<EventSpec> events)
    {
        if (Act >= 15)
            return events[random.Events.NextInt(events.Count)];
        int evolvable = CountEvolvable();
        var weights = new int[events.Count];
        int total = 0;
        for (int i = 0; i < events.Count; i++)
        {
            weights[i] = events[i].Id == "stone_miner" ? 1 + evolvable : 1;
            total += weights[i];
        }

        // Example: three events with the stone miner second and two evolvable monsters give
        // weights 1, 3, 1 and a total of 5; d of 0 picks the first event, 1 to 3 the miner, and 4
        // the third.
        int d = random.Events.NextInt(total);
        for (int i = 0; i < events.Count; i++)
        {
            if (d < weights[i])
                return events[i];
            d -= weights[i];
        }
        return events[0];
    }

    private int CountEvolvable()
    {
        int evolvable = 0;
        foreach (var m in Party.Monsters)
        {
            var s = catalog.ById(m.SpeciesId);
            // Counts once per monster, so two monsters of the same evolvable species add two; a
            // species counts if it lists any evolution.
            if (s.Evolutions.Count > 0)
                evolvable++;
        }

        return evolvable;
    }

    internal void ApplyOutcomes(IReadOnlyList<EventOutcome> outcomes, List<EventEffect> effects, int? givenMonster = null)
    {
        var rng = random.Events;
        foreach (var outcome in outcomes)
        {
            switch (outcome)
            {
                case GoldOutcome g:
                {
                    int amount = g.AmountAt(Act);
                    if (amount >= 0)
                    { Party.GrantGold(amount); effects.Add(new GoldChanged(amount)); }
                    else
                    {
                        // Losses are capped at the gold held: a loss of 50 with 30 gold spends 30
                        // and records -30.
                        int spent = Math.Min(Party.Gold, -amount);
                        Party.TrySpendGold(spent);
                        effects.Add(new GoldChanged(-spent));
                    }
                    break;
                }
                case HpOutcome h:
                {
                    int before = Hp;
                    // Healing stops at 20 but never lowers HP that is already above 20; damage
                    // leaves at least 1. HP 18 healed by 5 becomes 20 and records +2; HP 3 hit by
                    // 4 becomes 1 and records -2.
                    Hp = h.Amount >= 0 ? Math.Max(Hp, Math.Min(20, Hp + h.Amount))
                        : Math.Max(1, Hp + h.Amount);
                    effects.Add(new HpChanged(Hp - before));
                    break;
                }
                case StonesOutcome st:
                {
                    // A fixed type wins; otherwise the type comes from the given monster's species
                    // or from a party-wide offer, and every stone of this outcome shares that
                    // type.
                    var type = st.Type ?? (givenMonster is { } m
                        ? offers.StoneTypeFor(Party.Find(m).SpeciesId, rng)
                        : offers.StoneTypes(Party, 1, rng)[0]);
                    for (int i = 0; i < st.Count; i++)
                        Give(new StoneItem(default(Hex), 0, type), effects);
                    break;
                }
                case TmOutcome t:
                    Give(new TmItem(default(Hex), 0, t.TmId ?? offers.Tm(Act, rng, Party).TmId), effects);
                    break;
                case XpOutcome x:
                {
                    var monsters = Party.Monsters.ToArray();
                    // Without RandomMonster, the caller must pass a monster id.
                    int id = x.RandomMonster ? monsters[rng.NextInt(monsters.Length)].Id : givenMonster!.Value;
                    effects.Add(new XpGained(id, x.Amount, Party.AwardXp(id, x.Amount)));
                    break;
                }
                case LevelsOutcome lv:
                {
                    var monsters = Party.Monsters.ToArray();
                    var target = lv.RandomMonster
                        ? monsters[rng.NextInt(monsters.Length)]
                        : Party.Find(givenMonster!.Value);
                    // Sums the XP needed for each level crossed: a level 5 target gaining 2 levels
                    // receives XpToNext(5) plus XpToNext(6).
                    int xp = Enumerable.Range(target.Level, lv.Amount).Sum(Party.Progression.XpToNext);
                    effects.Add(new XpGained(target.Id, xp, Party.AwardXp(target.Id, xp)));
                    break;
                }
                case RecruitOutcome r:
                {
                    int level = RunRules.ShopLevel(Act, Party.Progression);
                    // A refused recruit is recorded as skipped instead of failing the event,
                    // unlike the recruit path in Use.
                    if (Party.Recruit(r.SpeciesId, level, out _).Ok)
                        effects.Add(new Recruited(r.SpeciesId, level));
                    else
                        effects.Add(new RecruitSkipped(r.SpeciesId));
                    break;
                }
                case AmuletOutcome:
                {
                    var amulet = DrawAmulets(1, rng)[0];
                    GrantAmulet(amulet.Id);
                    effects.Add(new AmuletGained(amulet.Id));
                    break;
                }
                case GiantOutcome:
                {
                    var target = Party.Find(givenMonster!.Value);
                    var types = GiantTypesOf(target);
                    // Stones are spent according to the party's plan across the target's giant
                    // types, with one StonesSpent entry per planned type, before the monster
                    // grows.
                    foreach (var (type, amount) in Party.StonePlan(
                                 types, RunRules.GiantMakerStones(target.Giant)))
                    {
                        Party.SpendStones(type, amount);
                        effects.Add(new StonesSpent(type, amount));
                    }
                    Party.Grow(target.Id);
                    // target.Giant is read after Grow has run.
                    effects.Add(new GrewGiant(target.Id, target.Giant));
                    break;
                }
                case WareOutcome:
                    Give(WareItem(VisitorWare!.Value), effects);
                    break;
                case LureOutcome:
                    // The lure depth is set two beyond the current depth.
                    LureDepth = Depth + 2;
                    effects.Add(new LureSet());
                    break;
                case CraftOutcome:
                    Craft(effects);
                    break;
                case ChanceOutcome c:
                {
                    // Example: branch weights 3 and 1 give rolls 0 to 2 for the first branch and 3
                    // for the second; only one branch runs, with the same given monster, and it
                    // may itself hold further chances.
                    int roll = rng.NextInt(c.Branches.Sum(b => b.Weight));
                    foreach (var branch in c.Branches)
                    {
                        if (roll < branch.Weight)
                        {
                            ApplyOutcomes(branch.Outcomes, effects, givenMonster);
                            break;
                        }

                        roll -= branch.Weight;
                    }

                    break;
                }
                default:
                    // An outcome type without a case stops processing here, and effects already
                    // applied stay in place.
                    throw new InvalidOperationException($"Unknown event outcome {outcome}.");
            }
        }
    }

    private void Give(BoardItem item, List<EventEffect> effects)
    {
        // The effect entry is recorded only after the item has been granted.
        Grant(item);
        effects.Add(new ItemGained(item));
    }

    private readonly record struct TutorDraw(int SpeciesId, string[] Moves);
}
