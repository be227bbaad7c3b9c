namespace MonsterChess.Sim.Core;

/// <summary>
/// Every random choice the simulation makes routes through one of these, seeded from the match seed. A match is
/// therefore exactly replayable from its seed.
/// </summary>
/// <remarks>
/// xoshiro128**: a 128-bit state, fast, and small enough to snapshot by copying four words. Chosen over
/// <c>System.Random</c> because its algorithm is frozen by us rather than by the runtime — a .NET upgrade cannot silently
/// change what a seed means.
/// </remarks>
public sealed class DeterministicRandom
{
    private uint state0;
    private uint state1;
    private uint state2;
    private uint state3;

    public DeterministicRandom(ulong seed)
    {
        // Spread the seed over the four words with SplitMix64 (the algorithm the xoshiro authors recommend for
        // seeding): it decorrelates nearby seeds and makes the all-zero state, which xoshiro must never reach, vanishingly unlikely.
        var s = seed;
        // Each word takes the high 32 bits of a fresh SplitMix64 output; the four calls advance
        // the same local state in turn.
        state0 = (uint)(SplitMix64(ref s) >> 32);
        state1 = (uint)(SplitMix64(ref s) >> 32);
        state2 = (uint)(SplitMix64(ref s) >> 32);
        state3 = (uint)(SplitMix64(ref s) >> 32);
        // xoshiro stays at zero forever once all four words are zero, so that state is never
        // allowed in.
        if ((state0 | state1 | state2 | state3) == 0) state0 = 1;   // unreachable in practice; cheap insurance
    }

    /// <summary>
    /// The whole state: restoring a position has to restore the random stream too,
    /// or everything drawn after the restore would differ from the run the state came from.
    /// </summary>
    public uint[] SaveState() => [state0, state1, state2, state3];

    /// <summary>Restores a state captured by <see cref="SaveState"/>. Four words, not all zero.</summary>
    public void LoadState(IReadOnlyList<uint> state)
    {
        // Same rule as the constructor: an all-zero state would make every later draw zero.
        if (state.Count != 4 || (state[0] | state[1] | state[2] | state[3]) == 0)
            throw new ArgumentException("A state is four words, not all zero.", nameof(state));
        state0 = state[0];
        state1 = state[1];
        state2 = state[2];
        state3 = state[3];
    }

    /// <summary>The next 32 bits of the stream.</summary>
    public uint NextUInt()
    {
        // The output is computed from state1 before the state is stepped forward below.
        var result = RotateLeft(state1 * 5, 7) * 9;
        var t = state1 << 9;
        // These XORs depend on one another's results, so the order of steps has to stay exactly as
        // it is.
        state2 ^= state0;
        state3 ^= state1;
        state1 ^= state2;
        state0 ^= state3;
        state2 ^= t;
        state3 = RotateLeft(state3, 11);
        return result;
    }

    /// <summary>
    /// A value in <c>[0, maxExclusive)</c> with no modulo bias: Lemire's multiply-and-reject, so a uniform 32-bit draw
    /// scales to any bound by taking the high word of the 64-bit product — rejecting only in the rare region that would
    /// otherwise be hit one residue too often.
    /// </summary>
    public int NextInt(int maxExclusive)
    {
        // Zero is rejected as well as negatives, since [0, 0) holds no value to return.
        if (maxExclusive <= 0) throw new ArgumentOutOfRangeException(nameof(maxExclusive), maxExclusive, "Bound must be positive.");

        var bound = (uint)maxExclusive;
        var product = (ulong)NextUInt() * bound;
        var low = (uint)product;
        // Rejection can only happen when the low word is below the bound, so most draws skip the
        // modulo altogether.
        if (low < bound)
        {
            // -bound mod bound: how many of the 2^32 states would land on a favoured residue.
            var threshold = (uint)-(int)bound % bound;
            while (low < threshold)
            {
                product = (ulong)NextUInt() * bound;
                low = (uint)product;
            }
        }
        // The high word of the 64-bit product lies in [0, bound), so the cast to int cannot
        // overflow.
        return (int)(product >> 32);
    }

    /// <summary>True with probability <paramref name="percent"/>/100.</summary>
    public bool Chance(int percent) => NextInt(100) < percent;

    private static uint RotateLeft(uint value, int count) => (value << count) | (value >> (32 - count));

    private static ulong SplitMix64(ref ulong state)
    {
        state += 0x9E3779B97F4A7C15;
        var z = state;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
        return z ^ (z >> 31);
    }
}
