/*
 * Stands in for user memory when none is configured, answering every call without touching
 * storage. Queries return empty lists, null or false, and state-changing calls complete at once.
 * The two remember calls instead report failure with StorageUnavailable and a shared message, so
 * callers can tell a refused write from a stored one.
 */
using IF.AI.Assistant.Abstractions.Memory;

namespace IF.AI.Assistant.Core.Memory;

/// <summary>
/// User memory for hosts that configure none: reads are empty, writes are refused as storage
/// unavailable, and nothing is kept.
/// </summary>
public sealed class NullUserMemory : IUserMemory
{
    private const string Unavailable = "User memory is not configured.";

    /// <summary>
    /// One profile instance is created with the object and handed out for its whole lifetime.
    /// </summary>
    public UserProfile Profile { get; } = new();

    /// <summary>
    /// The update callback is never invoked, so the profile keeps its default values.
    /// </summary>
    public Task UpdateProfileAsync(Action<UserProfile> update, CancellationToken ct = default) => Task.CompletedTask;

    public Task<MemoryWriteResult> RememberAsync(string fact, MemoryCategory category, string sourceWorkspace, CancellationToken ct = default) =>
        Task.FromResult(MemoryWriteResult.Fail(MemoryWriteError.StorageUnavailable, Unavailable));

    public Task<MemoryWriteResult> RememberByKeyAsync(string key, string value, MemoryCategory category, string sourceWorkspace, CancellationToken ct = default) =>
        Task.FromResult(MemoryWriteResult.Fail(MemoryWriteError.StorageUnavailable, Unavailable));

    public IReadOnlyList<UserFact> Recall(string topic) => [];

    public IReadOnlyList<UserFact> RecallByCategory(MemoryCategory category) => [];

    /// <summary>
    /// Reports zero facts removed, whatever the topic.
    /// </summary>
    public Task<int> ForgetAsync(string topic, CancellationToken ct = default) => Task.FromResult(0);

    public Task RecordWorkspaceAccessAsync(string workspacePath, CancellationToken ct = default) => Task.CompletedTask;

    public IReadOnlyList<WorkspaceAccess> GetRecentWorkspaces(int maxResults = 10) => [];

    public string? GetPreference(string key) => null;

    public Task SetPreferenceAsync(string key, string value, CancellationToken ct = default) => Task.CompletedTask;

    /// <summary>
    /// Consent is never held for any path, and granting it does not change this answer.
    /// </summary>
    public bool HasConsent(string workspacePath) => false;

    public Task GrantConsentAsync(string workspacePath, string rulesHash, CancellationToken ct = default) => Task.CompletedTask;

    public Task RevokeConsentAsync(string workspacePath, CancellationToken ct = default) => Task.CompletedTask;

    public IReadOnlyList<WorkspaceConsent> GetConsentedWorkspaces() => [];

    public IReadOnlyList<AuditEntry> GetAuditTrail(int maxEntries = 100) => [];

    /// <summary>
    /// The snapshot carries the same Profile instance and the current UTC time.
    /// </summary>
    public Task<MemorySnapshot> ExportAsync(CancellationToken ct = default) =>
        Task.FromResult(new MemorySnapshot { Profile = Profile, ExportedAt = DateTimeOffset.UtcNow });

    public Task LoadAsync(CancellationToken ct = default) => Task.CompletedTask;

    public Task SaveAsync(CancellationToken ct = default) => Task.CompletedTask;

    /// <summary>
    /// The diagnostic reports the not-configured message as its warning.
    /// </summary>
    public Task<StorageDiagnostic> ValidateStorageAsync(CancellationToken ct = default) =>
        Task.FromResult(new StorageDiagnostic { Warnings = [Unavailable] });
}
