using System.Globalization;
using MonsterChess.Sim;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Content;

/// <summary>Whom a spell reaches: foes (the target, the target and the foes beside it, every foe) or its
/// own side (the caster alone, every ally).</summary>
public enum SpellArea { Target, TargetAndAdjacent, AllEnemies, Self, Allies }

/// <summary>
/// A move as data: what Meta reads (id, name, type, learn level) and what its
/// <see cref="SpellBehaviour"/> does in battle. Every effect whose magnitude is zero is left out.
/// </summary>
public sealed record SpellSpec(string Id, string Name, ElementType Type, MoveCategory Category, int LearnLevel)
{
    /// <summary>The learn levels, lowest first: a spell learned at <c>LearnLevels[i]</c> is in band i+1.</summary>
    public static IReadOnlyList<int> LearnLevels { get; } = [1, 8, 16, 24];

    /// <summary>The damage's power; 0 deals none.</summary>
    public int Power { get; init; }
    public SpellArea Area { get; init; }
    /// <summary>The farthest target distance it is cast at; null: any.</summary>
    public int? Range { get; init; }
    public int RestBars { get; init; }
    /// <summary>Sixths of the meter it may be cast short of full (0..5).</summary>
    public int CastCutSixths { get; init; }
    /// <summary>Ticks it charges before it goes off.</summary>
    public int ChargeTicks { get; init; }
    public int Hits { get; init; } = 1;
    /// <summary>Flies along a hex line and strikes every foe on its path.</summary>
    public bool Projectile { get; init; }
    /// <summary>Needs a straight line to its target (a projectile always does).</summary>
    public bool NeedsLine { get; init; }

    public StatusCondition Status { get; init; }
    public int StatusChance { get; init; }
    public int StunTicks { get; init; }
    /// <summary>Power of each damage-over-time pulse; 0 applies none.</summary>
    public int DotPower { get; init; }
    public int DotPulses { get; init; }
    /// <summary>Percent of each pulse's damage that heals the caster.</summary>
    public int DrainPercent { get; init; }
    public int BlindChance { get; init; }
    /// <summary>Percent of each receiver's max HP healed.</summary>
    public int HealPercent { get; init; }
    public int ShieldPoints { get; init; }
    public int ImmuneTicks { get; init; }
    public bool Cleanses { get; init; }
    public BuffStat? Buff { get; init; }
    public int BuffPercent { get; init; }
    public int BuffTicks { get; init; } = SimConstants.DefaultBuffTicks;
    public BuffStat? Debuff { get; init; }
    public int DebuffPercent { get; init; }
    public int DebuffTicks { get; init; } = SimConstants.DefaultBuffTicks;
    /// <summary>Percent the receiver's next move of <see cref="EmpowerType"/> (any, when null) hits harder.</summary>
    public int EmpowerPercent { get; init; }
    public ElementType? EmpowerType { get; init; }
}

/// <summary>The one-line text of a spell, as the playbook shows it.</summary>
public static class SpellDescription
{
    /// <summary>Type and category, then power, shape and every effect, e.g. "Fire Special, power 110,
    /// charges 0.8 s, 30% Burn, rests 2".</summary>
    public static string Summary(SpellSpec spell)
    {
        var parts = new List<string> { $"{spell.Type} {spell.Category}" };
        if (spell.Power > 0) parts.Add(spell.Hits > 1 ? $"power {spell.Power} ×{spell.Hits}" : $"power {spell.Power}");
        parts.Add(spell.Area switch
        {
            SpellArea.TargetAndAdjacent => "hits the target and the foes beside it",
            SpellArea.AllEnemies => "reaches every foe",
            SpellArea.Self => "on itself",
            SpellArea.Allies => "on every ally",
            _ => spell.Projectile ? "flies in a line" : "one target",
        });
        if (spell.Range is { } range) parts.Add($"range {range}");
        if (spell.NeedsLine && !spell.Projectile) parts.Add("needs a straight line");
        if (spell.ChargeTicks > 0) parts.Add($"charges {Seconds(spell.ChargeTicks)}");
        if (spell.StatusChance > 0) parts.Add($"{spell.StatusChance}% {spell.Status}");
        if (spell.StunTicks > 0) parts.Add($"stuns {Seconds(spell.StunTicks)}");
        if (spell.DotPower > 0)
            parts.Add($"{spell.DotPulses} pulses of power {spell.DotPower}" + (spell.DrainPercent > 0 ? $", drains {spell.DrainPercent}%" : ""));
        if (spell.BlindChance > 0) parts.Add($"blinds ({spell.BlindChance}% miss)");
        if (spell.HealPercent > 0) parts.Add($"heals {spell.HealPercent}% HP");
        if (spell.ShieldPoints > 0) parts.Add($"shield {spell.ShieldPoints}");
        if (spell.ImmuneTicks > 0) parts.Add($"immune {Seconds(spell.ImmuneTicks)}");
        if (spell.Cleanses) parts.Add("cleanses");
        if (spell.Buff is { } buff) parts.Add($"+{spell.BuffPercent}% {buff} for {Seconds(spell.BuffTicks)}");
        if (spell.Debuff is { } debuff) parts.Add($"-{spell.DebuffPercent}% {debuff} for {Seconds(spell.DebuffTicks)}");
        if (spell.EmpowerPercent > 0) parts.Add($"next {spell.EmpowerType?.ToString() ?? "any"} move +{spell.EmpowerPercent}%");
        if (spell.RestBars > 0) parts.Add($"rests {spell.RestBars}");
        return string.Join(", ", parts);
    }

    private static string Seconds(int ticks) =>
        string.Create(CultureInfo.InvariantCulture, $"{(double)ticks / SimConstants.TicksPerSecond:0.#} s");
}
