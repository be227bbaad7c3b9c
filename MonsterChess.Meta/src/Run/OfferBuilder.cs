using MonsterChess.Content;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;

namespace MonsterChess.Meta.Run;
public sealed class OfferBuilder
{
    private readonly SpeciesCatalog catalog;
    private readonly IReadOnlyDictionary<string, TmSpec> tms;
    private readonly string[][] tmIdsByTier;
    private readonly RunCatalog run;
    private readonly Progression progression;
    private readonly Dictionary<int, ElementType> evolvedBy = new();

    public OfferBuilder(SpeciesCatalog catalog, IReadOnlyDictionary<string, TmSpec> tms,
        RunCatalog run, Progression? progression = null)
    {
        this.catalog = catalog;
        this.run = run;
        this.progression = progression ?? Progression.Standard;
        this.tms = tms;
        // Always three ranks, so a rank with no TMs stays in place as an empty array.
        tmIdsByTier = Enumerable.Range(1, 3)
            .Select(tier => tms.Values.Where(tm => tm.Tier == tier).Select(tm => tm.Id)
                .Order(StringComparer.Ordinal).ToArray())
            .ToArray();
        // DrawTier skips empty tiers, but a library with no tier 1 TM is refused here at
        // construction.
        if (tmIdsByTier[0].Length == 0)
            throw new ArgumentException("Every act can draw a tier 1 TM, so the library needs at least one.", nameof(tms));
        // The first evolution step reaching a target decides its stone; TryAdd keeps that one when
        // several lines share a target.
        foreach (Species species in catalog.All)
            foreach (EvolutionStep step in species.Evolutions)
                evolvedBy.TryAdd(step.TargetId, step.StoneType);
        InPlayStoneTypes = run.Pool.SelectMany(id => catalog.ById(id).Evolutions)
            .SelectMany(step => step.StoneTypes).Distinct().Order().ToArray();
    }

    // Every stone typing that the species in the run's pool evolve with.
    public IReadOnlyList<ElementType> InPlayStoneTypes { get; }

    // What you could actually hand over right now: the stone typings your own party's evolutions spend.
    public IReadOnlyList<ElementType> SpendableStoneTypes(Party party) =>
        party.Monsters.SelectMany(m => catalog.ById(m.SpeciesId).Evolutions)
            .SelectMany(step => step.StoneTypes).Distinct().ToArray();

    // Leads with typings the party could actually spend, and tops up from the in-play set.
    public IReadOnlyList<ElementType> StoneTypes(Party party, int count, DeterministicRandom rng)
    {
        var chosen = new List<ElementType>(count);
        TakeRandom(SpendableStoneTypes(party).ToList(), chosen, count, rng);
        // Already chosen typings are filtered out so the top-up never repeats one of the party's
        // own picks.
        TakeRandom(InPlayStoneTypes.Where(t => !chosen.Contains(t)).ToList(), chosen, count, rng);
        return chosen;
    }

    // Mostly a typing of this species' own stones and evolutions, otherwise any typing in play.
    public ElementType StoneTypeFor(int speciesId, DeterministicRandom rng)
    {
        Species species = catalog.ById(speciesId);
        ElementType[] types = species.StoneTyping.Concat(species.Evolutions.SelectMany(step => step.StoneTypes)).Distinct().ToArray();
        // A species with no stones or evolutions has an empty list here, so it always takes the
        // in-play set.
        IReadOnlyList<ElementType> pool = rng.Chance(60) && types.Length > 0 ? types : InPlayStoneTypes;
        return pool[rng.NextInt(pool.Count)];
    }

    public int TierOf(string tmId) => tms[tmId].Tier;

    // The stone a win may drop, if one does: both the chance and which fallen mon carries it
    // follow the stone-drop weights of their stages, and the typing is the stone that species
    // evolved with. The mon is named by its slot in the list.
    public (int Slot, ElementType Stone)? StoneDrop(IReadOnlyList<int> deadSpeciesIds, DeterministicRandom rng, int bonusPercent = 0)
    {
        int[] weights = deadSpeciesIds.Select(id => RunRules.StoneDropWeight(catalog.ById(id).Stage)).ToArray();
        int total = weights.Sum();
        // The drop chance is capped at the weight total itself, so weights summing to 30 give a
        // 30% chance (plus bonus), and anything at 50 or more gives 50% plus bonus. A zero total
        // never rolls.
        if (total == 0 || !rng.Chance(Math.Min(50 + bonusPercent, total + bonusPercent))) return null;
        int roll = rng.NextInt(total);
        for (int slot = 0; slot < weights.Length; slot++)
            if ((roll -= weights[slot]) < 0) return (slot, evolvedBy[deadSpeciesIds[slot]]);
        throw new InvalidOperationException("Unreachable: the roll is below the weight total.");
    }

    public TmOffer Tm(int act, DeterministicRandom rng, Party? party = null)
    {
        // Tiers are drawn as indices 0 to 2, so tier rank 1 is index 0.
        int tier = DrawTier(RunRules.TmTierWeights(act), tmIdsByTier.Select(t => t.Length).ToArray(), rng);
        return new TmOffer(tmIdsByTier[tier][PickTm(tmIdsByTier[tier], party, rng)]);
    }

    // Several TMs at once, each drawn with the same tier weights as Tm, without repeats.
    public IReadOnlyList<string> Tms(int act, int count, DeterministicRandom rng, Party? party = null)
    {
        // Working copies let picked TMs be removed, so a tier that empties stops being drawn and
        // no TM repeats; the loop also ends early once every tier is spent.
        var remaining = tmIdsByTier.Select(ids => ids.ToList()).ToArray();
        var chosen = new List<string>(count);
        while (chosen.Count < count && remaining.Any(ids => ids.Count > 0))
        {
            List<string> tier = remaining[DrawTier(RunRules.TmTierWeights(act),
                remaining.Select(ids => ids.Count).ToArray(), rng)];
            int pick = PickTm(tier, party, rng);
            chosen.Add(tier[pick]);
            tier.RemoveAt(pick);
        }
        return chosen;
    }

    // Which TM of a tier comes up: with a party on hand, usually one a party mon can learn.
    // Without one, or when none of the tier is learnable, this is just the plain roll.
    private int PickTm(IReadOnlyList<string> tier, Party? party, DeterministicRandom rng)
    {
        int[] deliverable = party is null ? Array.Empty<int>()
            : Enumerable.Range(0, tier.Count).Where(i => PartyCanLearn(party, tier[i])).ToArray();
        // The chance is only rolled when something learnable is there.
        return deliverable.Length > 0 && rng.Chance(75)
            ? deliverable[rng.NextInt(deliverable.Length)] : rng.NextInt(tier.Count);
    }

    // Whether any party mon can learn the TM's move.
    public bool PartyCanLearn(Party party, string tmId) =>
        party.Monsters.Any(m => catalog.CanLearnTm(m.SpeciesId, tms[tmId].Spell.Id));

    // One more mon, escorting nobody: drawn on the capture weights, with the top tier left out.
    public int StraySpecies(int act, DeterministicRandom rng) =>
        DrawSpecies(RunRules.CaptureTierWeights(act).Select((w, i) => i == 6 ? 0 : w).ToArray(), rng, out _);

    // The species a collector asks for: drawn on the capture weights, stepped up to the form it
    // would have at the given wild level, and redrawn while the caller rejects it.
    public int CollectorWanted(int act, int wildLevel, DeterministicRandom rng, Func<int, bool> reject)
    {
        // Before act 10 the fifth tier is held back, unless the four below it carry no weight at
        // all; the tiers above it never come up.
        bool gateStrong = act < 10;
        IReadOnlyList<int> table = RunRules.CaptureTierWeights(act);
        int[] weights = Enumerable.Range(0, table.Count)
            .Select(i => i < 5 && (i != 4 || !gateStrong || table.Take(4).Sum() <= 0) ? table[i] : 0).ToArray();
        // Up to twenty draws in all.
        int Draw() => FieldedForm(DrawSpecies(weights, rng, out _), wildLevel, rng);
        int wanted = Draw();
        // The twentieth draw is returned even if it is still rejected.
        for (int tries = 1; tries < 20 && reject(wanted); tries++) wanted = Draw();
        return wanted;
    }

    // Walks a species up its evolutions while the level clears each step by at least two and the
    // target is in the run's pool; where the line branches, one branch is picked at random.
    public int FieldedForm(int baseId, int level, DeterministicRandom rng) => FieldedForm(catalog, run, baseId, level, rng);

    internal static int FieldedForm(SpeciesCatalog catalog, RunCatalog run, int baseId, int level, DeterministicRandom rng)
    {
        Species current = catalog.ById(baseId);
        while (true)
        {
            EvolutionStep[] conditions = current.Evolutions.Where(step =>
                level - step.RequiresLevel >= 2 && run.Pool.Contains(step.TargetId)).ToArray();
            if (conditions.Length == 0) return current.Id;
            // A single branch is taken without a roll, so linear lines consume no randomness.
            current = catalog.ById(conditions[conditions.Length == 1 ? 0 : rng.NextInt(conditions.Length)].TargetId);
        }
    }

    public int CollectorReward(int wantedSpecies, int act, DeterministicRandom rng,
        out bool mythical, bool allowMythical = true)
    {
        // From act 5, when allowed and the mythical tier is stocked, a rare roll pays with a mythical.
        mythical = allowMythical && act >= 5 &&
            run.ShopByTier.Count > 6 && run.ShopByTier[6].Count > 0 && rng.Chance(1);
        if (mythical) return run.ShopByTier[6][rng.NextInt(run.ShopByTier[6].Count)];
        // Run tiers count from one here while ShopByTier is indexed from zero, hence tier - 1
        // below.
        int tier = Math.Min(run.Tiers[wantedSpecies] + 1, 5);
        // A shop species one tier up (capped at five) that doesn't lead to the wanted species.
        int[] eligible = run.ShopByTier[tier - 1].Where(id => !InLine(id, wantedSpecies)).ToArray();
        // If every species in that shop tier leads to the wanted one, the tiers below it are drawn
        // from as well.
        if (eligible.Length == 0)
            eligible = run.ShopByTier.Take(tier).SelectMany(ids => ids).Where(id => !InLine(id, wantedSpecies)).ToArray();
        return eligible[rng.NextInt(eligible.Length)];
    }

    // Whether speciesId is baseId itself or one of its evolutions further up the line.
    private bool InLine(int baseId, int speciesId) => baseId == speciesId ||
        catalog.ById(baseId).Evolutions.Any(step => InLine(step.TargetId, speciesId));

    // A tier by the given weights among the shop tiers that hold species, then a flat pick inside it.
    private int DrawSpecies(IReadOnlyList<int> tierWeights, DeterministicRandom rng, out int tierIndex)
    {
        int[] candidatesPerTier = Enumerable.Range(0, tierWeights.Count)
            .Select(t => t < run.ShopByTier.Count ? run.ShopByTier[t].Count : 0).ToArray();
        tierIndex = DrawTier(tierWeights, candidatesPerTier, rng);
        IReadOnlyList<int> options = run.ShopByTier[tierIndex];
        // Equal weights of one make this a flat pick that still runs through DrawTier's single
        // NextInt call.
        return options[DrawTier(Enumerable.Repeat(1, options.Count).ToArray(),
            options.Select(_ => 1).ToArray(), rng)];
    }

    // A weighted pick over tier indices, skipping empty tiers. Zero total weight falls back to a
    // flat pick over whatever has any.
    internal static int DrawTier(IReadOnlyList<int> weights, IReadOnlyList<int> candidatesPerTier,
        DeterministicRandom rng)
    {
        // Weights and counts may differ in length; only the shared prefix is considered.
        int n = Math.Min(weights.Count, candidatesPerTier.Count);
        int total = 0;
        for (int i = 0; i < n; i++) total += candidatesPerTier[i] > 0 ? weights[i] : 0;
        // With zero weight over stocked tiers, any stocked tier is equally likely regardless of
        // its weight.
        if (total == 0)
            return Enumerable.Range(0, n).Where(i => candidatesPerTier[i] > 0).ToArray()[rng.NextInt(
                Enumerable.Range(0, n).Count(i => candidatesPerTier[i] > 0))];
        int roll = rng.NextInt(total);
        for (int i = 0; i < n; i++)
        {
            // Empty tiers add nothing to the total, so they are skipped here to keep roll ranges
            // aligned with it.
            if (candidatesPerTier[i] == 0) continue;
            if (roll < weights[i]) return i;
            roll -= weights[i];
        }
        throw new InvalidOperationException("The tier roll wandered past the candidate list.");
    }

    private static void TakeRandom(List<ElementType> from, List<ElementType> into, int count, DeterministicRandom rng)
    {
        while (into.Count < count && from.Count > 0)
        {
            int pick = rng.NextInt(from.Count);
            into.Add(from[pick]);
            from.RemoveAt(pick);
        }
    }
}
