using System.Numerics;
using MonsterChess.Sim.Types;
using MonsterChess.Sim.Units;

namespace MonsterChess.Playback;

/// <summary>
/// Everything about one unit that changes over a battle, as timelines
/// sampled at a tick. A transform swaps the species and the stats that
/// derive from it, and a growth the maximum health alone, both as a step.
/// </summary>
internal sealed class UnitTrack {
  // Position is a chain of glides, each from one tile to the next over
  // its own duration.
  private readonly record struct Glide(
      int Start,
      int Duration,
      BoardPoint From,
      BoardPoint To,

      // Marks a glide that was stopped short, which no later move
      // continues.
      bool Held = false,

      // This glide meets the next one mid-step. PositionAt turns that join
      // into a Hermite curve whose tangent is the velocity across the join,
      // which is what lets a diagonal path turn corners smoothly.
      bool Continues = false);

  private readonly List<Glide> glides = [];
  private readonly Stepped<string> species;
  private readonly Stepped<int> maxHp;
  private readonly Stepped<int> energyMax;
  private readonly int spawnedAt;
  private int? diedAt;
  private readonly List<HpStep> hpSteps = [];
  private readonly List<int> hits = [];
  private readonly List<Lunge> lunges = [];
  private readonly List<Pulse> pulses = [];
  private readonly Stepped<int> energy = new(0);
  private readonly Stepped<int> castCut = new(0);
  private readonly Stepped<int> shield = new(0);
  private readonly Stepped<bool> stunned = new(false);
  private readonly Stepped<ElementType?> dot = new(null);
  private readonly Stepped<BuffFlags> buffs = new(BuffFlags.None);
  private readonly Stepped<StatusCondition> status = new(StatusCondition.None);
  private readonly Stepped<bool> transformed = new(false);
  private readonly Stepped<int> blindChance = new(0);
  private readonly Stepped<(int Percent, ElementType? Element)> empower = new((0, null));
  private readonly List<Turn> turns = [];

  // The overlay's windows: a strike's window opens three ticks before
  // the tick it was recorded at.
  private readonly List<AttackWindow> attackWindows = [];
  private readonly List<HitWindow> hitWindows = [];
  private readonly List<CastWindow> castWindows = [];

  public UnitTrack(
      int id,
      Team team,
      string speciesId,
      int maxHp,
      int energyMax,
      BoardPoint spawn,
      int spawnedAt) {
    Id = id;
    Team = team;
    SpeciesId = speciesId;
    MaxHp = maxHp;
    EnergyMax = energyMax;
    species = new(speciesId);
    this.maxHp = new(maxHp);
    this.energyMax = new(energyMax);
    Spawn = spawn;
    this.spawnedAt = spawnedAt;
  }

  public int Id { get; }

  /// <summary>What this unit was at a tick, transforms included.</summary>
  public string SpeciesAt(double tick) => species.At(tick);

  public Team Team { get; }
  public string SpeciesId { get; }
  public int MaxHp { get; }
  public int EnergyMax { get; }
  public BoardPoint Spawn { get; }

  /// <summary>
  /// Starts an eight-tick glide. When the last glide ends where this one
  /// starts, is not held and began at most 45 ticks ago, it is cut to end
  /// now and joined to this one; otherwise it is settled first.
  /// </summary>
  public void AddMove(int tick, BoardPoint from, BoardPoint to) {
    if (glides.Count > 0) {
      var last = glides[^1];
      // Only a glide that began at most 45 ticks before this move is joined; an older or held one
      // is settled instead.
      if (!last.Held && last.To == from && tick - last.Start <= 45) {
        // The previous glide is cut to end at this tick and marked as continuing, so PositionAt
        // blends it into the new one. If the move comes at the same tick as the last one started,
        // its duration becomes zero and it counts as already finished.
        glides[^1] = last with { Duration = tick - last.Start, Continues = true };
      } else {
        SettleBy(tick);
      }
    }

    glides.Add(new() { Start = tick, Duration = PlaybackTiming.MaxGlideTicks, From = from, To = to });
  }

  /// <summary>
  /// Cuts the last glide off at a tick if it is still running there.
  /// With charging it is also marked so that no later move continues it.
  /// </summary>
  internal void SettleBy(int tick, bool charging = false) {
    if (glides.Count == 0) return;

    var last = glides[^1];
    // Min keeps a glide that already ended earlier unchanged. A tick before the glide's start
    // gives a negative duration, and PositionAt treats that glide as already at its end.
    glides[^1] = last with { Duration = Math.Min(last.Duration, tick - last.Start), Held = last.Held || charging };
  }

  public void MarkDied(int tick) => diedAt = tick;

  public void AddDamage(int tick, int remainingHp) {
    // The value the health bar was showing right then, which is not
    // always the previous event's: the bar moves smoothly, so a second
    // hit can land before the first one's change has finished showing.
    hpSteps.Add(new(tick, DisplayedHpAt(tick), remainingHp));
    hits.Add(tick);
  }

  public void AddHeal(int tick, int remainingHp) => hpSteps.Add(new(tick, DisplayedHpAt(tick), remainingHp));

  public void SetEnergy(int tick, int value) => energy.Set(tick, value);

  public void SetCastCut(int tick, int value) => castCut.Set(tick, value);

  /// <summary>
  /// New shape, with its own stats and a full health bar.
  /// </summary>
  public void AddTransform(int tick, string speciesId, int maxHpValue, int energyMaxValue) {
    species.Set(tick, speciesId);
    maxHp.Set(tick, maxHpValue);
    energyMax.Set(tick, energyMaxValue);
    transformed.Set(tick, true);
    // From and To are both the new maximum, so the bar jumps straight to full instead of sliding.
    hpSteps.Add(new(tick, maxHpValue, maxHpValue));
  }

  private int? grewAt;

  /// <summary>
  /// How far the last growth has come at a tick, from zero to one, or
  /// null before any growth.
  /// </summary>
  private double? GrowthAt(double tick)
      => grewAt is { } at && tick >= at ? Math.Min(1, (tick - at) / GrowthDuration) : null;

  /// <summary>Ticks a growth takes to complete.</summary>
  private const double GrowthDuration = 30;

  /// <summary>
  /// A new maximum health. The bar starts from the share it was showing
  /// and moves to the new health.
  /// </summary>
  public void AddGrowth(int tick, int maxHpValue, int hpValue) {
    // The displayed health rescaled to the new maximum.
    var from = DisplayedHpAt(tick) * maxHpValue / maxHp.At(tick);

    maxHp.Set(tick, maxHpValue);
    hpSteps.Add(new(tick, from, hpValue));
    grewAt = tick;
  }

  public void SetShield(int tick, int points) => shield.Set(tick, points);

  public void SetStunned(int tick, bool value) => stunned.Set(tick, value);

  public void SetDot(int tick, ElementType? type) => dot.Set(tick, type);

  public void SetStatus(int tick, StatusCondition value) => status.Set(tick, value);

  public void SetBlind(int tick, int chance) => blindChance.Set(tick, chance);

  public void SetEmpower(int tick, int percent, ElementType? type) => empower.Set(tick, (percent, type));

  /// <summary>The change's direction, from the level's new total.</summary>
  public void SetBuff(int tick, BuffStat stat, int total) {
    var (up, down) = Flags(stat);

    // A new total clears both of the stat's flags before setting one.
    var rest = buffs.Last & ~(up | down);
    // Builds on Last, the most recently set value, rather than on the value at this tick. Buff
    // changes are therefore expected to arrive in tick order.
    buffs.Set(tick, total > 0 ? rest | up : total < 0 ? rest | down : rest);
  }

  private static (BuffFlags Up, BuffFlags Down) Flags(BuffStat stat) => stat switch {
    BuffStat.Attack => (BuffFlags.Attack, BuffFlags.AttackDown),
    BuffStat.Defense => (BuffFlags.Defense, BuffFlags.DefenseDown),
    BuffStat.AttackSpeed => (BuffFlags.AttackSpeed, BuffFlags.AttackSpeedDown),
    _ => throw new ArgumentOutOfRangeException(nameof(stat), stat, null)
  };

  // Animation events, each sampled over its own window.
  public void AddLunge(int tick, BoardPoint direction) => lunges.Add(new(tick, direction));

  public void AddTurn(int tick, BoardPoint direction) => turns.Add(new(tick, direction));

  public void AddPulse(int tick, int duration, double strength) => pulses.Add(new(tick, duration, strength));

  /// <summary>
  /// The window opens three ticks early so the wind-up shows before the recorded strike.
  /// </summary>
  public void AddAttackMotion(int tick, BoardPoint heading, bool melee) => attackWindows.Add(new(tick - PlaybackTiming.WindUpTicks, heading, melee));

  public void AddHitMotion(int tick, BoardPoint from) => hitWindows.Add(new(tick, from));

  public void AddCastMotion(int tick, int duration, double strength) => castWindows.Add(new(tick, duration, strength));

  public BoardPoint PositionAt(double tick) {
    // Searches the newest glide first. This relies on moves being added in non-decreasing tick
    // order, so the first glide that has started is the one in effect.
    for (int i = glides.Count - 1; i >= 0; --i) {
      var glide = glides[i];
      if (glide.Start > tick) {
        continue;
      }

      // Catches cut glides of zero or negative length before the division by Duration below.
      if (glide.Duration <= 0 || tick >= glide.Start + glide.Duration) {
        return glide.To;
      }

      // Hermite between the glide's ends. At each end that joins a
      // neighbouring glide the tangent is the velocity across that join,
      // so a diagonal path turns without a knee; an end without a join
      // has no velocity to carry.
      var before = i > 0 && glides[i - 1].Continues ? Velocity(glides[i - 1], glide) : default;
      // Continues is only set in AddMove just before another glide is appended, so whenever it is
      // true, glides[i + 1] exists.
      var after = glide.Continues ? Velocity(glide, glides[i + 1]) : default;
      var u = (tick - glide.Start) / glide.Duration;
      var u2 = u * u;
      var u3 = u2 * u;
      // Cubic Hermite with u running from zero to one. Its value is From at u = 0 and To at u = 1.
      // The tangents are velocities per tick, so they are scaled by Duration to match the
      // normalised u. A zero tangent gives an ease-in or ease-out at that end.
      return glide.From * (2 * u3 - 3 * u2 + 1)
          + before * (glide.Duration * (u3 - 2 * u2 + u))
          + glide.To * (3 * u2 - 2 * u3)
          + after * (glide.Duration * (u3 - u2));
    }

    return Spawn;
  }

  /// <summary>
  /// The velocity across a join: from the first glide's start to the
  /// second one's end, over the time between them.
  /// </summary>
  private static BoardPoint Velocity(Glide a, Glide b)
      => (b.To - a.From) * (1d / (b.Start + b.Duration - a.Start));

  /// <summary>
  /// How visible the unit is at a tick: hidden before it spawns, fully
  /// shown until it dies, then fading out over eighteen ticks.
  /// </summary>
  public double AlphaAt(double tick) {
    if (tick < spawnedAt) return 0;

    // The fade is linear. Example: nine ticks after death the alpha is 0.5, and from eighteen
    // ticks on it is 0.
    return diedAt is { } at && tick > at ? Math.Max(0, 1 - ((tick - at) / PlaybackTiming.DeathFadeTicks)) : 1;
  }

  public UnitFrame Sample(double tick)
      => new(
          Id,
          Team,
          species.At(tick),
          PositionAt(tick) + LungeOffsetAt(tick),
          // Rounded up so any remaining health shows.
          (int)Math.Ceiling(DisplayedHpAt(tick) - 1e-9),
          maxHp.At(tick),
          FlashAt(tick),
          CastPulseAt(tick),
          AlphaAt(tick),
          HeadingAt(tick),
          energy.At(tick),
          energyMax.At(tick),
          shield.At(tick),
          stunned.At(tick),
          dot.At(tick),
          buffs.At(tick),
          MotionAt(tick),
          status.At(tick),
          blindChance.At(tick),
          transformed.At(tick),
          empower.At(tick).Percent,
          empower.At(tick).Element,
          castCut.At(tick),
          GrowthAt(tick));

  private const int AttackLength = 9;
  private const int HitLength = 6;

  /// <summary>
  /// The overlay signals at a tick: the latest strike, hit and cast while
  /// inside their windows, and how far the death fade has come.
  /// </summary>
  private UnitMotion MotionAt(double tick) {
    var strike = Latest(attackWindows, w => w.Start, tick, AttackLength);
    var hit = Latest(hitWindows, w => w.Start, tick, HitLength);

    // Only the latest cast counts, and only while it is still running.
    CastWindow? cast = null;
    for (int i = castWindows.Count - 1; i >= 0; --i) {
      if (castWindows[i].Start <= tick) {
        // Only the most recently started cast is looked at. If that cast has ended, the result is
        // null even when an earlier, longer cast would still be running.
        cast = tick < castWindows[i].Start + castWindows[i].Duration ? castWindows[i] : null;
        break;
      }
    }

    // How far into the death fade the unit is.
    double? death = diedAt is { } d && tick >= d && tick < d + DeathWindow
        ? (tick - d) / DeathWindow
        : null;

    return new UnitMotion(
        strike is { } s ? Math.Clamp((tick - s.Start) / AttackLength, 0, 1) : null,
        strike?.Heading ?? default,
        strike?.Melee ?? false,
        hit is { } h ? (tick - h.Start) / HitLength : null,
        hit?.From ?? default,
        cast is { } c ? (tick - c.Start) / c.Duration : null,
        cast?.Strength ?? 0,
        death);
  }

  /// <summary>Ticks a killed unit takes to fade out.</summary>
  private const double DeathWindow = 18;

  private static T? Latest<T>(List<T> windows, Func<T, int> start, double tick, int length) where T : struct
  {
    for (int i = windows.Count - 1; i >= 0; --i) {
      if (start(windows[i]) > tick) continue;
      // Like the cast search above: the newest window that has started decides, and an older
      // overlapping window is never used.
      return tick < start(windows[i]) + length ? windows[i] : null;
    }

    return null;
  }

  private double CastPulseAt(double tick)
  {
    var result = 0d;
    for (int i = 0; i < pulses.Count; ++i) {
      var pulse = pulses[i];
      if (pulse.Start > tick || tick >= pulse.Start + pulse.Duration) {
        continue;
      }

      // Each pulse decays linearly from its strength to zero over its duration. When pulses
      // overlap, the strongest one at this tick wins.
      var value = pulse.Strength * (1 - ((tick - pulse.Start) / pulse.Duration));
      result = Math.Max(result, value);
    }

    return result;
  }

  /// <summary>
  /// A stat that changes over a battle. Each change keeps when it
  /// applied, and a tick resolves to the latest change at or before it.
  /// </summary>
  private sealed class Stepped<T>(T initial) {
    private readonly List<(int Start, T Value)> steps = [];

    /// <summary>
    /// The value set last, whatever its tick.
    /// </summary>
    public T Last => steps.Count == 0 ? initial : steps[^1].Value;

    public void Set(int tick, T value) => steps.Add((tick, value));

    /// <summary>
    /// Scans from the newest step backwards. Steps must be added in non-decreasing tick order for
    /// this to return the latest change at or before the tick.
    /// </summary>
    public T At(double tick) {
      for (int i = steps.Count - 1; i >= 0; --i) {
        if (steps[i].Start <= tick) {
          return steps[i].Value;
        }
      }

      return initial;
    }
  }

  /// <summary>The health the bar shows at a tick, moving to each new value over six ticks.</summary>
  private double DisplayedHpAt(double tick) {
    for (int i = hpSteps.Count - 1; i >= 0; --i) {
      if (hpSteps[i].Start > tick) continue;

      // Example: a step from 80 to 50 at tick 10 shows 65 at tick 13, and 50 from tick 16 on.
      var t = Math.Min(1, (tick - hpSteps[i].Start) / PlaybackTiming.HpEaseTicks);
      return hpSteps[i].From + ((hpSteps[i].To - hpSteps[i].From) * t);
    }

    // Before any health event the bar shows the starting maximum, not the stepped one.
    return MaxHp;
  }

  private double FlashAt(double tick) {
    for (int i = hits.Count - 1; i >= 0; --i) {
      if (hits[i] <= tick) {
        // The flash from the latest hit fades from 1 to 0 over six ticks; earlier hits are
        // ignored.
        return Math.Max(0, 1 - ((tick - hits[i]) / PlaybackTiming.FlashTicks));
      }
    }

    return 0;
  }

  private BoardPoint HeadingAt(double tick) {
    for (int i = turns.Count - 1; i >= 0; --i) {
      if (turns[i].Start <= tick) {
        return turns[i].Direction;
      }
    }

    // Before any turn, the heading depends on the team.
    return Team == Team.B ? new BoardPoint(0, -1) : new BoardPoint(0, 1);
  }

  private BoardPoint LungeOffsetAt(double tick) {
    for (int i = lunges.Count - 1; i >= 0; --i) {
      var (start, dir) = lunges[i];
      if (start > tick) {
        continue;
      }

      var u = (tick - start) / PlaybackTiming.AttackTicks;
      // The offset follows a half sine: it peaks at 0.3 tile along the direction at u = 0.5 and
      // returns to zero at u = 1.
      return u >= 1 ? default : dir * (PlaybackTiming.LungeDistance * Math.Sin(Math.PI * u));
    }

    return default;
  }

  private readonly record struct HpStep(int Start, double From, int To);

  private readonly record struct Lunge(int Start, BoardPoint Direction);

  private readonly record struct Turn(int Start, BoardPoint Direction);

  private readonly record struct Pulse(int Start, int Duration, double Strength);

  private readonly record struct AttackWindow(int Start, BoardPoint Heading, bool Melee);

  private readonly record struct HitWindow(int Start, BoardPoint From);

  private readonly record struct CastWindow(int Start, int Duration, double Strength);
}
