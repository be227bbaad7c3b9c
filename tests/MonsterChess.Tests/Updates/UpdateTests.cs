/*
 * Checks how the updater reads a release manifest, compares version strings, checks a downloaded
 * file by size and SHA-256, and builds the PowerShell script that swaps in the new build. Manifest
 * assembles the JSON from raw fragments so each case can break one field.
 */
using System.Security.Cryptography;
using System.Text;
using MonsterChess.Meta.Updates;
using Xunit;

namespace MonsterChess.Tests.Updates;

public class UpdateTests
{
    /// <summary>
    /// The payload is 9 bytes, matching the manifest's default size. Convert.ToHexString gives the
    /// hash in upper case.
    /// </summary>
    static readonly byte[] Payload = Encoding.UTF8.GetBytes("new build");
    static readonly string Hash = Convert.ToHexString(SHA256.HashData(Payload));

    /// <summary>
    /// Each argument is a raw JSON fragment, quotes included. An empty sha256 stands for the
    /// payload's real hash.
    /// </summary>
    static string Manifest(string version = "\"1.4.0\"", string url = "\"https://example.com/game.exe\"",
        string sha256 = "", string size = "9", string notes = "\"# 1.4.0\\r\\n## Fixes\\n- bug #3\"") =>
        $"{{\"version\":{version},\"url\":{url},\"sha256\":{(sha256 == "" ? $"\"{Hash}\"" : sha256)},\"size\":{size},\"notes\":{notes}}}";

    [Theory]
    [InlineData("https://example.com/game.exe")]
    [InlineData("http://127.0.0.1:8080/game.exe")]
    public void PublishedManifestParsesWithPlainNotes(string url)
    {
        Assert.True(UpdateManifest.TryParse(Manifest(url: $"\"{url}\""), out var m));
        // The parsed hash comes back in lower case. Loopback HTTP is accepted, unlike plain HTTP
        // to any other host.
        Assert.Equal(("1.4.0", url, Hash.ToLowerInvariant(), 9L), (m.Version, m.Url, m.Sha256, m.Size));
        // The notes lose their heading markers, and \r\n becomes \n, so "# 1.4.0\r\n## Fixes"
        // reads "1.4.0\nFixes".
        Assert.Equal("1.4.0\nFixes\n- bug #3", m.PlainNotes);
    }

    /// <summary>
    /// A single fault refuses the whole manifest. The last case adds a second "version" key ahead
    /// of the first.
    /// </summary>
    public static TheoryData<string> Refused => new()
    {
        "{\"version\":\"1.4.0\"",                              // malformed JSON
        "[1,2]",                                               // not an object
        Manifest(url: "\"http://example.com/game.exe\""),      // plain HTTP off the loopback
        Manifest(url: "\"file:///C:/game.exe\""),              // unsafe scheme
        Manifest(size: "\"9\""),                               // size written as a string
        Manifest(size: "9.5"),                                 // fractional size
        Manifest(size: "0"),                                   // size that checks nothing
        Manifest(version: "1.4"),                              // version as a number
        Manifest(version: "\"1.4.0-beta\""),                   // unparseable version
        Manifest(sha256: "\"abc123\""),                        // not a SHA-256
        "{\"version\":\"1.4.0\"}",                             // incomplete
        Manifest().Replace("{", "{\"version\":\"0.0.1\","),    // a repeated key
    };

    [Theory, MemberData(nameof(Refused))]
    public void UnsafeOrMalformedManifestIsRefusedWhole(string json) =>
        Assert.False(UpdateManifest.TryParse(json, out _));

    [Theory]
    [InlineData("1.4.0", "1.3.9", true)]
    [InlineData("1.10.0", "1.9.0", true)]   // numeric, not text, order
    [InlineData("1.3.9", "1.4.0", false)]
    [InlineData("1.4", "1.4.0", false)]     // missing parts count as zero
    [InlineData("2.0.0-rc", "1.0.0", false)] // a broken tag never updates
    public void NewerVersionIsToldFromOlder(string candidate, string current, bool newer) =>
        Assert.Equal(newer, ReleaseVersion.IsNewer(candidate, current));

    [Theory]
    [InlineData(9, false, UpdateCheck.Ok)]
    [InlineData(8, false, UpdateCheck.WrongSize)]
    [InlineData(9, true, UpdateCheck.WrongHash)]
    public void DownloadedFileIsCheckedBySizeAndHash(long size, bool otherHash, UpdateCheck expected)
    {
        Assert.True(UpdateManifest.TryParse(Manifest(), out var m));
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, Payload);
            string sha = otherHash ? new string('0', 64) : m.Sha256;
            Assert.Equal(expected, UpdateFile.VerifyFile(path, size, sha));
        }
        finally { File.Delete(path); }
        // The file was deleted in the finally block, so the check now reports it as unreadable
        // rather than wrong.
        Assert.Equal(UpdateCheck.Unreadable, UpdateFile.VerifyFile(path, m.Size, m.Sha256));
    }

    [Fact]
    public void SwapScriptMovesThePartOverTheQuotedExeAndRelaunches()
    {
        // A single quote is doubled inside a PowerShell single-quoted string, so the apostrophe in
        // the path reads as ''. The script waits for process 42 to end, moves the .part file over
        // the exe, then starts it.
        string script = UpdateFile.SwapScript(42, @"C:\Bob's Games\game.exe");
        Assert.StartsWith("Wait-Process -Id 42 ", script);
        Assert.Contains(@"Move-Item -LiteralPath 'C:\Bob''s Games\game.exe.part' -Destination 'C:\Bob''s Games\game.exe'", script);
        Assert.EndsWith(@"Start-Process -FilePath 'C:\Bob''s Games\game.exe'", script);
    }
}
