using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MonsterChess.Meta.Updates;

/// <summary>What the hosting publishes: one small JSON file naming the latest release, its size and its hash.</summary>
public sealed record UpdateManifest(string Version, string Url, string Sha256, long Size, string Notes)
{
    /// <summary>The notes with their markdown header marks removed - a native dialog shows them as plain text.</summary>
    public string PlainNotes => string.Join('\n',
        Notes.Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n').Select(
        line => line.StartsWith('#') ? line.TrimStart('#').TrimStart() : line));

    /// <returns>Whether a manifest was read from its published JSON - every malformed, incomplete or unsafe publication is refused
    /// as a whole, since a partial one must never be acted on.</returns>
    public static bool TryParse(string json, [NotNullWhen(true)] out UpdateManifest? manifest)
    {
        manifest = null;
        if (string.IsNullOrEmpty(json)) return false;
        JsonObject? root;
        try { root = JsonNode.Parse(json, documentOptions: new JsonDocumentOptions { AllowDuplicateProperties = false }) as JsonObject; }
        catch (JsonException) { return false; }
        // Each field must have the right JSON type. A size written as a string, or a fractional
        // size, is refused.
        if (root is null || Str(root, "version") is not { } version || Str(root, "url") is not { } url
            || Str(root, "sha256") is not { } sha256 || root["size"] is not JsonValue sizeNode
            || !sizeNode.TryGetValue(out long size) || Str(root, "notes") is not { } notes) return false;

        // The version must parse so IsNewer can compare it. The size must be positive for the size
        // check to mean anything.
        if (ReleaseVersion.Parse(version) is null || !SafeUrl(url) || !IsSha256(sha256) || size <= 0) return false;
        // The hash is stored lowercase to match the digest Verify computes.
        manifest = new UpdateManifest(version, url, sha256.ToLowerInvariant(), size, notes);
        return true;
    }

    static string? Str(JsonObject o, string key) =>
        o[key] is JsonValue v && v.TryGetValue(out string? text) ? text : null;

    /// <summary>HTTPS always; HTTP only to the loopback so a local update server can be exercised without TLS.</summary>
    static bool SafeUrl(string url) => Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
        && (uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback));

    /// <summary>
    /// Exactly 64 hex digits, the length of a SHA-256 digest in hex. Either case is accepted here.
    /// </summary>
    static bool IsSha256(string s) => s.Length == 64 && s.All(Uri.IsHexDigit);
}
