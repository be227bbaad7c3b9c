using MonsterChess.Sim;
using MonsterChess.Sim.Combat;
using MonsterChess.Sim.Core;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Content;

/// <summary>
/// Every species and spell, who learns what (by level and by TM), and how a monster of a species is
/// built for battle.
/// </summary>
public sealed class SpeciesCatalog
{
    /// <summary>A stat grows by its base every this many levels: base × (20 + level) / 20.</summary>
    private const int LevelScale = 20;
    private const int EnergyMax = 100;
    private const int EnergyPerAttack = 25;
    private const int BasicAttackPower = 35;

    private readonly Dictionary<int, Species> byId;
    private readonly Dictionary<string, Species> bySimId;
    private readonly IReadOnlyDictionary<int, IReadOnlyList<string>> learnsets;
    private readonly IReadOnlyDictionary<int, IReadOnlyList<string>> tmMoves;

    /// <param name="learnsets">Each species' moves by level, lowest learn level first; the first is its starter move.</param>
    /// <param name="tmMoves">The TM moves each species can take; a species missing here takes none.</param>
    public SpeciesCatalog(IReadOnlyList<Species> all, IEnumerable<SpellSpec> spells,
        IReadOnlyDictionary<int, IReadOnlyList<string>> learnsets, IReadOnlyDictionary<int, IReadOnlyList<string>> tmMoves)
    {
        All = all;
        byId = all.ToDictionary(s => s.Id);
        bySimId = all.ToDictionary(s => s.SimId, StringComparer.Ordinal);
        Spells = spells.ToDictionary(s => s.Id, StringComparer.Ordinal);
        this.learnsets = learnsets;
        this.tmMoves = tmMoves;
    }

    public IReadOnlyList<Species> All { get; }

    /// <summary>Every spell by id.</summary>
    public IReadOnlyDictionary<string, SpellSpec> Spells { get; }

    public Species ById(int id) => byId[id];

    /// <summary>The species a battle unit is of; throws <see cref="KeyNotFoundException"/> for an unknown sim id.</summary>
    public Species BySimId(string simId) => bySimId[simId];

    /// <summary>Every move the species learns by level, lowest learn level first.</summary>
    public IEnumerable<SpellSpec> Learnset(int speciesId) => learnsets[speciesId].Select(id => Spells[id]);

    public bool CanLearn(int speciesId, string spellId) => learnsets[speciesId].Contains(spellId);

    public bool CanLearnTm(int speciesId, string spellId) =>
        tmMoves.TryGetValue(speciesId, out var moves) && moves.Contains(spellId);

    /// <summary>The move a species starts with: the first of its learnset.</summary>
    public SpellSpec StarterMove(Species species) => Learnset(species.Id).First();

    /// <summary>
    /// The moves a monster joining at <paramref name="level"/> brings: its starter move, then one move
    /// drawn at every even level up to its own from those learned by then, as the party's draft
    /// would have, until the four slots are full.
    /// </summary>
    public MoveSet JoiningMoves(Species species, int level, DeterministicRandom rng)
    {
        var known = new List<string> { StarterMove(species).Id };
        for (var at = 2; at <= level && known.Count < 4; at += 2)
        {
            var offered = Learnset(species.Id).Where(s => s.LearnLevel <= at && !known.Contains(s.Id)).ToArray();
            if (offered.Length > 0) known.Add(offered[rng.NextInt(offered.Length)].Id);
        }
        return new MoveSet(known.ToArray());
    }

    /// <summary>
    /// The battle unit of a monster: its stats at the level, a basic attack of its first type, and one
    /// move behaviour per filled slot, in slot order.
    /// </summary>
    public UnitSpec ToUnitSpec(Species species, int level, MoveSet moves) =>
        new(species.SimId, species.Type1, species.Type2, StatsAt(species, level), BasicAttack(species),
            moves.Known.Select(id => (IBehaviour)new SpellBehaviour(Spells[id])).ToArray(), Level: level);

    /// <summary>Ditto's new form: the species with the moves it copies, learnable or not.</summary>
    public UnitSpec TransformCopy(Species species, MoveSet moves, int level) => ToUnitSpec(species, level, moves);

    /// <summary>
    /// Best first for the species: damage it would deal (power × hits, half again for its own type,
    /// times the attack stat the move uses), then by id, so the order is total.
    /// </summary>
    public static IEnumerable<SpellSpec> OrderBest(Species species, IEnumerable<SpellSpec> spells) =>
        spells.OrderByDescending(spell => Worth(species, spell)).ThenBy(spell => spell.Id, StringComparer.Ordinal);

    private static long Worth(Species species, SpellSpec spell)
    {
        var stat = spell.Category switch
        {
            MoveCategory.Physical => species.Attack,
            MoveCategory.Special => species.SpecialAttack,
            _ => 0,
        };
        var own = spell.Type == species.Type1 || spell.Type == species.Type2 ? 3 : 2;
        return (long)spell.Power * spell.Hits * own * stat;
    }

    /// <summary>
    /// Stats grow with the level from the base stats; speed sets the two intervals and the
    /// archetype the reach.
    /// </summary>
    private static UnitStats StatsAt(Species species, int level)
    {
        int Grow(int stat) => stat * (LevelScale + level) / LevelScale;
        return new UnitStats(
            MaxHp: 4 * Grow(species.Hp),
            Attack: Grow(species.Attack),
            Defense: Grow(species.Defense),
            SpecialAttack: Grow(species.SpecialAttack),
            SpecialDefense: Grow(species.SpecialDefense),
            EnergyMax: EnergyMax,
            EnergyPerAttack: EnergyPerAttack,
            AttackInterval: Math.Max(SimConstants.MinAttackInterval, 45 - species.Speed / 5),
            MoveInterval: Math.Max(SimConstants.WalkStepTicks, 24 - species.Speed / 10),
            Range: species.Archetype switch
            {
                Archetype.Attacking => 3,
                Archetype.Support => 2,
                _ => 1,
            });
    }

    /// <summary>A plain swing of the first type, with whichever attack stat is higher.</summary>
    private static MoveSpec BasicAttack(Species species) =>
        new("Attack", species.Type1, BasicAttackPower,
            species.Attack >= species.SpecialAttack ? MoveCategory.Physical : MoveCategory.Special);
}
