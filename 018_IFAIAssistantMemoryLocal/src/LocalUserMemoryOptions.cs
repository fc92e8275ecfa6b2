namespace IF.AI.Assistant.Memory.Local;

/// <summary>
/// Options for <see cref="LocalUserMemory"/>.
/// </summary>
public sealed class LocalUserMemoryOptions
{
    /// <summary>
    /// Directory for user memory files. Default: ~/.ifassistant/memory
    /// </summary>
    public string? StoragePath { get; set; }

    /// <summary>
    /// Maximum number of facts stored across all workspaces. Default: 1000.
    /// </summary>
    public int MaxFacts { get; set; } = 1000;

    /// <summary>
    /// Maximum file size in bytes before warning. Default: 50 KB.
    /// </summary>
    public long MaxFileSizeBytes { get; set; } = 51_200;

    /// <summary>
    /// Maximum number of Remember() calls per session. Default: 50.
    /// </summary>
    public int MaxRememberCallsPerSession { get; set; } = 50;

    /// <summary>
    /// Maximum facts per workspace. Default: 100.
    /// </summary>
    public int MaxFactsPerWorkspace { get; set; } = 100;

    /// <summary>
    /// Consent TTL — how long a grant is valid before re-consent is required. Default: 90 days.
    /// </summary>
    public TimeSpan ConsentTtl { get; set; } = TimeSpan.FromDays(90);

    /// <summary>
    /// Optional callback to compute the current hash of a workspace's rules file.
    /// When set, <see cref="LocalUserMemory.HasConsent"/> validates the rules hash on
    /// every check, detecting tampering between consent time and access time.
    /// Return null if the workspace has no rules file.
    /// </summary>
    public Func<string, string?>? RulesHashProvider { get; set; }

    internal string GetEffectiveStoragePath()
    {
        // An empty string is treated the same as unset and falls back to the home-directory
        // default.
        if (!string.IsNullOrEmpty(StoragePath))
            return StoragePath;

        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return Path.Combine(userProfile, ".ifassistant", "memory");
    }
}
