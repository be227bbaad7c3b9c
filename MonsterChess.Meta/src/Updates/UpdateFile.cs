using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace MonsterChess.Meta.Updates;

/// <summary>The release file put in place. The running process cannot replace the executable it is running from, so the
/// file arrives beside it with a helper left to swap and relaunch once this process has exited; until that happens the
/// game keeps running on the old build.</summary>
public static class UpdateFile
{
    public const string PartSuffix = ".part";

    public static UpdateCheck Verify(Stream file, long size, string sha256)
    {
        // Only the bytes from the current position are measured and hashed. The size check runs
        // first so a short file is not hashed.
        if (file.Length - file.Position != size) return UpdateCheck.WrongSize;
        string digest = Convert.ToHexString(SHA256.HashData(file)).ToLowerInvariant();
        // The digest is compared in lowercase, so the expected hash must already be lowercase, as
        // TryParse makes it.
        return digest == sha256 ? UpdateCheck.Ok : UpdateCheck.WrongHash;
    }

    public static UpdateCheck VerifyFile(string path, long size, string sha256)
    {
        try { using FileStream file = File.OpenRead(path); return Verify(file, size, sha256); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return UpdateCheck.Unreadable; }
    }

    /// <summary>PowerShell moving the verified file over the executable once the process has exited, then relaunching it.</summary>
    public static string SwapScript(int processId, string exePath)
    {
        // Both paths are quoted because they may hold spaces or apostrophes.
        string exe = PowerShellQuote(exePath), part = PowerShellQuote(exePath + PartSuffix);
        // The move is tried up to 20 times, half a second apart, about 10 seconds in all, because
        // the old executable can stay locked briefly after exit. Relaunch runs even if every move
        // fails.
        return $"Wait-Process -Id {processId.ToString(CultureInfo.InvariantCulture)} -ErrorAction SilentlyContinue; "
             + $"for ($i = 0; $i -lt 20; $i++) {{ try {{ Move-Item -LiteralPath {part} -Destination {exe} -Force -ErrorAction Stop; break }} catch {{ Start-Sleep -Milliseconds 500 }} }}; "
             + $"Start-Process -FilePath {exe}";
    }

    /// <summary>
    /// Inside single quotes PowerShell expands nothing, and only a doubled quote stands for a
    /// literal apostrophe.
    /// </summary>
    public static string PowerShellQuote(string text) => "'" + text.Replace("'", "''", StringComparison.Ordinal) + "'";
}
