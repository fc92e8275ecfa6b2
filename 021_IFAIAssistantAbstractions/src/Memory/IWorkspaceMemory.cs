/*
 * Declares the contract for a workspace-scoped memory. It covers a root path, rules text and
 * discoveries, a folder structure model, and remembered facts that each carry a duration. It also
 * records file accesses, holds a single current task and keeps registered tool capabilities.
 * Context refresh, model building, related-file search and the two save methods are asynchronous
 * and accept an optional cancellation token, while the remaining members are synchronous.
 */
using System.Text.Json.Serialization;

namespace IF.AI.Assistant.Abstractions.Memory;

public interface IWorkspaceMemory
{
    string RootPath { get; }

    string Rules { get; }

    WorkspaceDiscoveries Discoveries { get; }

    Task RefreshContextAsync(CancellationToken ct = default);

    Task BuildMentalModelAsync(CancellationToken ct = default);

    FolderModel GetStructure();

    /// <summary>
    /// maxResults defaults to 10 when the caller passes no value.
    /// </summary>
    Task<IReadOnlyList<string>> FindRelatedFilesAsync(string concept, int maxResults = 10, CancellationToken ct = default);

    IReadOnlyList<string> GetKeyFiles();

    /// <summary>
    /// duration defaults to MemoryDuration.Session when omitted.
    /// </summary>
    void Remember(string fact, MemoryDuration duration = MemoryDuration.Session);

    IReadOnlyList<string> Recall(string topic);

    int Forget(string topic);

    void RecordFileAccess(string relativePath, FileAccessType type);

    Task SaveSessionAsync(CancellationToken ct = default);

    void SetCurrentTask(string description, string? notes = null);

    void UpdateCurrentTask(string? notes = null, string? status = null);

    TaskState? GetCurrentTask();

    void AddTaskRelatedFile(string relativePath);

    void ClearCurrentTask();

    IReadOnlyList<ToolCapability> AvailableTools { get; }

    void RegisterTool(ToolCapability tool);

    void RememberToolCapability(string toolName, string capability);

    IReadOnlyList<ToolCapability> GetToolsFor(string topic);

    Task SaveDiscoveriesAsync(CancellationToken ct = default);
}

/// <summary>
/// JsonStringEnumConverter makes System.Text.Json read and write these members by name, so renaming
/// one changes stored JSON while reordering does not.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum MemoryCategory
{
    Identity,
    Professional,
    Preferences,
    Organization,
    Technical,
    General,
    Architecture,
    Decision,
    Constraint,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum MemoryLayer
{
    Session,

    Workspace,

    User
}

public enum MemoryWriteError
{
    None,

    ConsentRequired,

    ContentRejected,

    ContentWarning,

    CapacityExceeded,

    IntegrityFailure,

    StorageUnavailable
}

public enum MemoryDuration
{
    Session,

    ShortTerm,

    LongTerm,
    Permanent,
}
