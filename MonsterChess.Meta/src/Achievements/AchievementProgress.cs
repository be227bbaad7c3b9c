using System.Security.Cryptography;
using System.Text;
using MonsterChess.Content;

namespace MonsterChess.Meta.Achievements;

/// <summary>
/// The achievement book: never lost, nothing silent. The format is guard rail, never
/// security: the MAC key ships with the game, so a determined editor can forge a book that
/// validates. What the HMAC buys is that no accident and no half-written file produces one
/// that silently loads as garbage.
/// </summary>
public sealed class AchievementProgress
{
    internal static readonly byte[] Magic = "PKRA"u8.ToArray();
    internal const byte Version = 1;

    private static readonly byte[] Key = "<achievement-mac-key>"u8.ToArray();
    private const int MacLength = 32;

    private readonly Dictionary<string, long> counters = new (StringComparer.Ordinal);

    public long Value(string counter)
    {
        if (counter.StartsWith(AchievementCounters.KindsPrefix, StringComparison.Ordinal))
        {
            string prefix = counter[AchievementCounters.KindsPrefix.Length..];
            // A "kinds:" query counts distinct counters with this prefix and a positive value, not
            // their sum.
            return counters.Count(c => c.Key.StartsWith(prefix, StringComparison.Ordinal) && c.Value > 0);
        }

        return counters.TryGetValue(counter, out long value) ? value : 0;
    }

    public bool IsUnlocked(AchievementDef def) => Value(def.Counter) >= def.Target;

    /// <summary>
    /// The only way a counter moves: apply the delta, then return every achievement it newly
    /// unlocked, in catalogue order.
    /// </summary>
    public IReadOnlyList<AchievementDef> Apply(
        AchievementDelta delta, IReadOnlyList<AchievementDef> defs)
    {
        // The locked set is taken before the changes, so only achievements that were locked
        // beforehand can be returned, and they keep catalogue order.
        AchievementDef[] before = defs.Where(d => !IsUnlocked(d)).ToArray();
        foreach (AchievementChange change in delta.Changes)
        {
            long now = Value(change.Counter);
            // Add accumulates; Best keeps the larger value, so a Best change never lowers a
            // counter.
            counters[change.Counter] = change.Op == AchievementOp.Add ? now + change.Value : Math.Max(now, change.Value);
        }

        return before.Where(IsUnlocked).ToArray();
    }

    public byte[] ToBytes()
    {
        using MemoryStream body = new ();
        using (BinaryWriter writer = new (body, Encoding.UTF8))
        {
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write(counters.Count);
            // Ordinal key order makes the bytes, and hence the MAC, the same for the same counters
            // regardless of how the dictionary was filled.
            foreach ((string name, long value) in counters.OrderBy(c => c.Key, StringComparer.Ordinal))
            {
                writer.Write(name);
                writer.Write(value);
            }
        }

        byte[] bytes = body.ToArray();
        // The file is the body followed by its 32-byte HMAC-SHA256 tag.
        return [.. bytes, .. HMACSHA256.HashData(Key, bytes)];
    }

    /// <summary>
    /// Never throws and never partially populates: missing, truncated, wrong magic,
    /// wrong version, or a failed MAC all yield an empty book.
    /// </summary>
    public static AchievementProgress FromBytes(byte[]? file)
    {
        AchievementProgress book = new ();
        // The minimum size is the magic, the version byte, the count and the tag; anything shorter
        // cannot be a valid book.
        if (file == null || file.Length < Magic.Length + 1 + sizeof(int) + MacLength)
        {
            return book;
        }

        byte[] body = file[..^MacLength];
        // The tag is checked before any parsing, with a fixed-time comparison.
        if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(Key, body), file.AsSpan()[^MacLength..]))
        {
            return book;
        }

        try
        {
            using MemoryStream stream = new (body);
            using BinaryReader reader = new (stream, Encoding.UTF8);
            if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic) ||
                reader.ReadByte() != Version)
            {
                return book;
            }

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = reader.ReadString();
                // A duplicated name takes its last value.
                book.counters[name] = reader.ReadInt64();
            }
        }
        catch (Exception exc) when (exc is EndOfStreamException or IOException or FormatException)
        {
            // A fresh instance is returned so that counters read before the failure are discarded.
            return new AchievementProgress();
        }

        return book;
    }
}
