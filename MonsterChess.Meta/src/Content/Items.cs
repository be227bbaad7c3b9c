using MonsterChess.Sim.Types;

namespace MonsterChess.Content;

/// <summary>
/// A TM: it teaches its spell. Tier 1–3 sets how rare and dear it is; a <see cref="Learner"/>, when
/// set, is the one final-form species whose party draws it in a loadout.
/// </summary>
public sealed record TmSpec(string Id, int Tier, SpellSpec Spell, int? Learner = null)
{
    /// <summary>Named after the move it teaches.</summary>
    public string Name => Spell.Name;
}

/// <summary>The stats an amulet (or a vitamin) can raise; Energy and the two speeds shrink what they act on.</summary>
public enum AmuletStat { Hp, Attack, Defense, SpecialAttack, SpecialDefense, Energy, EnergyOnHit, AttackSpeed, MovementSpeed }

/// <summary>How often an amulet comes up in a draw.</summary>
public enum AmuletRarity { Common, Uncommon, Rare }

/// <summary>An amulet: worn the whole run, drawable from <see cref="FromAct"/>, each copy adding its modifier again.</summary>
public sealed record AmuletSpec(string Id, string Name, string Text, int FromAct, AmuletRarity Rarity, AmuletModifier Modifier);

/// <summary>What an amulet does.</summary>
public abstract record AmuletModifier;

/// <summary>Raises a stat by a percent, for every monster or, with <see cref="Types"/>, for monsters of one of those types.</summary>
public sealed record UnitStatModifier(AmuletStat Stat, int Percent, IReadOnlyList<ElementType>? Types = null) : AmuletModifier;

/// <summary>Percent points added to the catch roll.</summary>
public sealed record CatchChanceModifier(int Percent) : AmuletModifier;

/// <summary>Points added to the shiny chance.</summary>
public sealed record ShinyChanceModifier(int Amount) : AmuletModifier;

/// <summary>Gold granted every battle.</summary>
public sealed record GoldPerBattleModifier(int Amount) : AmuletModifier;

/// <summary>XP granted every battle.</summary>
public sealed record XpPerBattleModifier(int Amount) : AmuletModifier;

/// <summary>Run HP healed on every win.</summary>
public sealed record HpPerWinModifier(int Amount) : AmuletModifier;

/// <summary>How much the interest cap rises.</summary>
public sealed record InterestCapModifier(int Amount) : AmuletModifier;
