/*
 * Keeps the upgrade currency, the rank bought for each upgrade id, the last loadout and amulet
 * picks and a species baseline, and saves them as a binary body followed by an HMAC-SHA256 tag
 * over that body. FromBytes checks size, tag, magic and version before reading any field, and
 * every failure gives empty progress rather than a partly filled one. Writing can also target the
 * version 1 layout, which lacks the baseline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MonsterChess.Content;

namespace MonsterChess.Meta.Upgrades;

public sealed class UpgradeProgress
{
    /// <summary>
    /// Version 2 adds the species baseline after the two lists; BytesAt writes it only for this
    /// version or later.
    /// </summary>
    internal const byte Version = 2;
    const byte FirstVersion = 1;
    const int MacLength = 32;
    internal static readonly byte[] Magic = "PKRU"u8.ToArray();

    static readonly byte[] Key = "REPLACE_WITH_UPGRADE_SAVE_KEY"u8.ToArray();
    readonly Dictionary<string, int> ranks = new(StringComparer.Ordinal);
    List<string> lastLoadouts = new();
    List<string> lastAmulets = new();

    public long Balance { get; private set; }
    public long Lifetime { get; private set; }
    public long SpeciesBaseline { get; private set; }
    public IReadOnlyList<string> LastLoadouts => lastLoadouts;
    public IReadOnlyList<string> LastAmulets => lastAmulets;

    public int Rank(string id) => ranks.GetValueOrDefault(id);

    /// <summary>
    /// Buy lowers only Balance, so Lifetime keeps the total ever credited.
    /// </summary>
    public void Credit(int bp)
    {
        Balance += bp;
        Lifetime += bp;
    }

    /// <summary>
    /// The next price is indexed by the current rank, so rank 0 costs Prices[0]; an upgrade at
    /// MaxRanks has no price.
    /// </summary>
    public int? NextPrice(UpgradeDef def) => Rank(def.Id) >= def.MaxRanks ? null : def.Prices[Rank(def.Id)];

    public bool Buy(UpgradeDef def)
    {
        // A maxed upgrade or a balance below the price returns false and changes nothing.
        if (NextPrice(def) is not { } price || Balance < price) return false;
        Balance -= price;
        ranks[def.Id] = Rank(def.Id) + 1;
        return true;
    }

    public void RememberPicks(IEnumerable<string> loadouts, IEnumerable<string> amulets)
    {
        lastLoadouts = loadouts.ToList();
        lastAmulets = amulets.ToList();
    }

    public void RecordSpeciesBaseline(long value) => SpeciesBaseline = value;

    public byte[] ToBytes() => BytesAt(Version);

    internal byte[] ToBytesAtVersion(byte version) => BytesAt(version);

    byte[] BytesAt(byte version)
    {
        using var buffer = new MemoryStream();
        using (var writer = new BinaryWriter(buffer, Encoding.UTF8, leaveOpen: true))
        {
            writer.Write(Magic);
            writer.Write(version);
            writer.Write(Balance);
            writer.Write(Lifetime);
            writer.Write(ranks.Count);
            // Ranks are written in ordinal id order so the same state always gives the same bytes
            // and the same tag.
            foreach (var (id, rank) in ranks.OrderBy(r => r.Key, StringComparer.Ordinal))
            {
                writer.Write(id);
                writer.Write(rank);
            }
            WriteList(writer, lastLoadouts);
            WriteList(writer, lastAmulets);
            if (version >= Version) writer.Write(SpeciesBaseline);
        }
        byte[] body = buffer.ToArray();
        // The 32-byte tag goes last, which is what FromBytes strips off using MacLength.
        return body.Concat(HMACSHA256.HashData(Key, body)).ToArray();
    }

    /// <summary>
    /// Reads files of every version from FirstVersion to Version. Never throws and never partially
    /// populates: missing, truncated, wrong magic, wrong version, or a failed MAC all yield fresh
    /// progress.
    /// </summary>
    public static UpgradeProgress FromBytes(byte[]? file)
    {
        // The shortest file is the magic, the version byte and the tag.
        if (file is null || file.Length < Magic.Length + 1 + MacLength) return new UpgradeProgress();

        byte[] body = file[..^MacLength];
        // The tag is compared in fixed time before any field is parsed, so altered bytes are never
        // read.
        if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(Key, body), file.AsSpan(body.Length)))
            return new UpgradeProgress();

        try
        {
            using var reader = new BinaryReader(new MemoryStream(body), Encoding.UTF8);
            if (!reader.ReadBytes(Magic.Length).AsSpan().SequenceEqual(Magic)) return new UpgradeProgress();
            byte version = reader.ReadByte();
            // Every version from FirstVersion to Version is accepted; the baseline read further
            // down depends on which one it is.
            if (version < FirstVersion || version > Version) return new UpgradeProgress();

            var progress = new UpgradeProgress { Balance = reader.ReadInt64(), Lifetime = reader.ReadInt64() };
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string id = reader.ReadString();
                progress.ranks[id] = reader.ReadInt32();
            }
            progress.lastLoadouts = ReadList(reader);
            progress.lastAmulets = ReadList(reader);
            // A version 1 file has no baseline, so it stays 0.
            if (version >= Version) progress.SpeciesBaseline = reader.ReadInt64();
            return progress;
        }
        catch (Exception exc) when (exc is EndOfStreamException or IOException or FormatException)
        {
            // A count or string length that runs past the end of the body ends here as empty
            // progress.
            return new UpgradeProgress();
        }
    }

    static void WriteList(BinaryWriter writer, List<string> items)
    {
        writer.Write(items.Count);
        foreach (string item in items) writer.Write(item);
    }

    static List<string> ReadList(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        // A negative count reads as an empty list instead of reaching the list constructor, which
        // would throw on it.
        if (count < 0) return new List<string>();
        var items = new List<string>(count);
        for (int i = 0; i < count; i++) items.Add(reader.ReadString());
        return items;
    }
}
