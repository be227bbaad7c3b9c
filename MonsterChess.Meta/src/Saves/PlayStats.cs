using System.Globalization;
using System.Security.Cryptography;

namespace MonsterChess.Meta.Saves;

/// <summary>
/// Play time as its own file, so no run is ever started to start counting.
/// Signed like a save, so a file copied out and copied back can't be made to say more (or less) than it did.
/// </summary>
public sealed class PlayStats
{
    /// <summary>
    /// FromBytes rejects any other version byte and returns a fresh record.
    /// </summary>
    internal const byte Version = 1;
    /// <summary>
    /// Length of an HMAC-SHA256 tag in bytes.
    /// </summary>
    private const int MacLength = 32;
    /// <summary>
    /// The file starts with these four bytes; FromBytes checks them after the MAC matches.
    /// </summary>
    internal static readonly byte[] Magic = "PKRS"u8.ToArray();
    private static readonly byte[] Key = "REPLACE_WITH_STATS_HMAC_KEY"u8.ToArray();

    /// <summary>How long the player's battles have actually taken.</summary>
    public long BattleMilliseconds { get; private set; }

    /// <summary>One battle finished, done however quickly it was. Never negative.</summary>
    public void AddBattle(long milliseconds)
    {
        // Zero and negative spans are ignored, so the total only grows. A load also goes through
        // here, so a stored negative total reads as 0.
        if (milliseconds > 0) BattleMilliseconds += milliseconds;
    }

    /// <summary>A span of milliseconds as a player would say it: "42s", "42m", "3h 7m".</summary>
    public static string Span(long milliseconds)
    {
        // Negative input counts as 0, and integer division drops the leftover milliseconds. For
        // example, 11,220,000 ms is 11,220 s, which is 3 h and (187 % 60) = 7 min, giving "3h 7m".
        var seconds = Math.Max(0, milliseconds) / 1000;
        var hours = seconds / 3600;
        var minutes = seconds / 60 % 60;

        // The hours form is used from one hour up, seconds below a minute, and whole minutes in
        // between.
        return hours > 0 ? string.Create(CultureInfo.InvariantCulture, $"{hours}h {minutes}m") : seconds < 60 ? string.Create(CultureInfo.InvariantCulture, $"{seconds}s") : string.Create(CultureInfo.InvariantCulture, $"{minutes}m");
    }

    public byte[] ToBytes()
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        // The order magic, version, then total is the order FromBytes reads back. The payload is 4
        // + 1 + 8 = 13 bytes.
        writer.Write(Magic);
        writer.Write(Version);
        writer.Write(BattleMilliseconds);
        return Seal(stream.ToArray());
    }

    /// <summary>The payload and its HMAC together, the form both ends of a load works on.</summary>
    internal static byte[] Seal(byte[] payload) => [.. payload, .. HMACSHA256.HashData(Key, payload)];

    /// <summary>The record in <paramref name="file"/>, or a fresh one when there is none it can be trusted enough to read.</summary>
    public static PlayStats FromBytes(byte[] file)
    {
        var stats = new PlayStats();
        // Only an exact 13 + 32 = 45 byte file is considered. Any other length gives a zero total
        // rather than an exception.
        if (file is null || file.Length != Magic.Length + 1 + sizeof(long) + MacLength) return stats;

        var payload = file[..^MacLength];
        // The comparison runs in fixed time, and the MAC is checked before any field is parsed.
        if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(Key, payload), file.AsSpan(payload.Length))) return stats;

        using var reader = new BinaryReader(new MemoryStream(payload));
        // A file whose MAC matches but whose magic or version differs still yields a fresh record.
        if (!reader.ReadBytes(Magic.Length).AsSpan().SequenceEqual(Magic) || reader.ReadByte() != Version) return stats;

        stats.AddBattle(reader.ReadInt64());
        return stats;
    }
}
