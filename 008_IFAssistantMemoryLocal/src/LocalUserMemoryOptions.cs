using System;
using System.IO;

namespace IF.Assistant.Memory.Local;

/// <summary>
/// Configuration options for <see cref="LocalUserMemory"/>.
/// </summary>
public sealed class LocalUserMemoryOptions
{
    /// <summary>
    /// Storage path for memory files. Default: ~/.ifassistant/memory/
    /// </summary>
    public string? StoragePath { get; set; }

    /// <summary>
    /// Maximum total facts across all workspaces. Default: 1000.
    /// </summary>
    public int MaxFacts { get; set; } = 1000;

    /// <summary>
    /// Maximum single file size in bytes. Default: 50 KB.
    /// </summary>
    public long MaxFileSizeBytes { get; set; } = 51_200;

    /// <summary>
    /// Maximum remember calls per session. Default: 50.
    /// </summary>
    public int MaxRememberCallsPerSession { get; set; } = 50;

    /// <summary>
    /// Maximum facts per workspace. Default: 100.
    /// </summary>
    public int MaxFactsPerWorkspace { get; set; } = 100;

    /// <summary>
    /// Default consent TTL. Default: 90 days.
    /// </summary>
    public TimeSpan ConsentTtl { get; set; } = TimeSpan.FromDays(90);

    /// <summary>
    /// Optional function to compute a rules hash for a workspace path.
    /// Used to detect rule changes and trigger re-consent.
    /// </summary>
    public Func<string, string?>? RulesHashProvider { get; set; }

    /// <summary>
    /// Gets the effective storage path.
    /// </summary>
    internal string GetEffectiveStoragePath()
    {
        // An empty string is treated like null and falls back to the home directory default.
        if (!string.IsNullOrEmpty(StoragePath))
        {
            return StoragePath;
        }

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".ifassistant", "memory");
    }
}
