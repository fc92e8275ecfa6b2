using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Security;

/// <summary>
/// The per-profile secret that signs consent and memory files: 32 random bytes kept in
/// "consent.key" inside the user's own data directory, readable by the owner only.
/// </summary>
public static class ConsentKeyProvider
{
    private const string KeyFileName = "consent.key";
    private const int KeyLength = 32;
    private static readonly object Gate = new();

    public static byte[] GetOrCreateKey(string directory, ILogger? logger = null)
    {
        lock (Gate)
        {
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, KeyFileName);
            if (File.Exists(path))
            {
                var existing = File.ReadAllBytes(path);
                if (existing.Length == KeyLength)
                    return existing;
                logger?.LogWarning("Consent key at {Path} is malformed; creating a new one (earlier grants no longer verify)", path);
            }

            var key = RandomNumberGenerator.GetBytes(KeyLength);
            File.WriteAllBytes(path, key);
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            return key;
        }
    }
}
