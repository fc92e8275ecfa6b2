/*
 * Data shapes for the user's memory: the profile and learned facts, facts as resolved across
 * memory layers, the outcome of a write, a full export snapshot, a storage health report, and what
 * was discovered about one workspace (facts, key files, patterns, the current task and its folder
 * layout). The sealed classes have settable properties and are changed in place, while the records
 * are immutable and built with init setters. A snapshot gathers the profile, facts, preferences,
 * workspace accesses, consents and audit entries into one value stamped with its export time.
 */
namespace IF.AI.Assistant.Abstractions.Memory;

/// <summary>What the assistant knows about the user across workspaces.</summary>
public sealed class UserProfile
{
	public string? PreferredLanguage { get; set; }
}

/// <summary>A fact about the user; superseded facts are kept but no longer active.</summary>
public sealed class UserFact
{
	public string? Key { get; set; }

	public string Content { get; set; } = string.Empty;

	public MemoryCategory Category { get; set; }

	/// <summary>Gets or sets the workspace the fact was learned in.</summary>
	public string Source { get; set; } = string.Empty;

	public DateTimeOffset LearnedAt { get; set; }

	/// <summary>
	/// Null while the fact is active; a set time marks it superseded, so the fact is kept but no
	/// longer active.
	/// </summary>
	public DateTimeOffset? SupersededAt { get; set; }
}

/// <summary>A fact as resolved across the memory layers.</summary>
public sealed record ResolvedFact
{
	public string? Key { get; init; }

	public string Content { get; init; } = string.Empty;

	public MemoryCategory Category { get; init; }

	public MemoryLayer Layer { get; init; }

	public DateTimeOffset LearnedAt { get; init; }

	public bool IsCrossWorkspace { get; init; }
}

/// <summary>The result of a memory write.</summary>
public sealed record MemoryWriteResult(bool Success, MemoryWriteError? Error, string Message, UserFact? Replaced = null)
{
	/// <summary>
	/// A success carries MemoryWriteError.None rather than a null error, plus the fact it replaced,
	/// if any.
	/// </summary>
	public static MemoryWriteResult Ok(string message, UserFact? replaced = null) => new(true, MemoryWriteError.None, message, replaced);

	/// <summary>
	/// A failure never carries a replaced fact, since Replaced keeps its null default.
	/// </summary>
	public static MemoryWriteResult Fail(MemoryWriteError error, string message) => new(false, error, message);
}

/// <summary>Everything the user memory holds, for export.</summary>
public sealed record MemorySnapshot
{
	/// <summary>
	/// Each member defaults to an empty value, so a snapshot built with only some members set still
	/// has no null collections to guard against.
	/// </summary>
	public UserProfile Profile { get; init; } = new();

	public IReadOnlyList<UserFact> Facts { get; init; } = Array.Empty<UserFact>();

	/// <summary>
	/// A new empty dictionary per instance, so snapshots never share one preferences map.
	/// </summary>
	public IReadOnlyDictionary<string, string> Preferences { get; init; } = new Dictionary<string, string>();

	public IReadOnlyList<WorkspaceAccess> Workspaces { get; init; } = Array.Empty<WorkspaceAccess>();

	public IReadOnlyList<WorkspaceConsent> Consents { get; init; } = Array.Empty<WorkspaceConsent>();

	public IReadOnlyList<AuditEntry> AuditTrail { get; init; } = Array.Empty<AuditEntry>();

	/// <summary>
	/// Left at default(DateTimeOffset) unless the exporter sets it.
	/// </summary>
	public DateTimeOffset ExportedAt { get; init; }
}

/// <summary>The health of the memory storage.</summary>
public sealed record StorageDiagnostic
{
	public int FactCount { get; init; }

	public long FileSizeBytes { get; init; }

	public bool IsWritable { get; init; }

	public bool PermissionsCorrect { get; init; }

	public bool EncryptionActive { get; init; }

	public bool IntegrityVerified { get; init; }

	/// <summary>
	/// Empty when the storage raised no warnings.
	/// </summary>
	public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
}

public sealed record WorkspaceAccess
{
	public string Path { get; init; } = string.Empty;

	public DateTimeOffset LastAccessed { get; init; }

	public int SessionCount { get; init; }

	public string? LastTask { get; init; }
}

/// <summary>What the assistant has learned about a workspace.</summary>
public sealed class WorkspaceDiscoveries
{
	public string? Summary { get; set; }

	/// <summary>
	/// Each list starts as a fresh empty list per instance, so callers can add to it without a null
	/// check.
	/// </summary>
	public List<DiscoveredFact> Facts { get; set; } = [];

	public List<string> KeyFiles { get; set; } = [];

	public List<string> Patterns { get; set; } = [];

	/// <summary>
	/// Null when no task is being tracked for the workspace.
	/// </summary>
	public TaskState? CurrentTask { get; set; }

	/// <summary>
	/// Nullable, so a workspace that has never been analysed has no time rather than a default one.
	/// </summary>
	public DateTimeOffset? LastAnalyzed { get; set; }
}

public sealed class DiscoveredFact
{
	public string Content { get; set; } = string.Empty;

	public MemoryDuration Duration { get; set; }

	public DateTimeOffset LearnedAt { get; set; }
}

public sealed class TaskState
{
	public string Description { get; set; } = string.Empty;

	public string? Status { get; set; }

	public DateTimeOffset StartedAt { get; set; }

	public DateTimeOffset LastUpdatedAt { get; set; }

	public string? Notes { get; set; }

	public List<string> RelatedFiles { get; set; } = [];
}

public sealed class ToolCapability
{
	public string Name { get; set; } = string.Empty;

	public string? Description { get; set; }

	public List<string> Provides { get; set; } = [];
}

/// <summary>The top-level shape of a workspace folder.</summary>
public sealed class FolderModel
{
	public string RootPath { get; set; } = string.Empty;

	public List<string> TopLevelFiles { get; set; } = [];

	/// <summary>
	/// A node holds only counts, not child nodes, so the model describes the folder one level deep.
	/// </summary>
	public List<FolderNode> TopLevelFolders { get; set; } = [];

	public int TotalFiles { get; set; }

	public int TotalFolders { get; set; }
}

public sealed class FolderNode
{
	public string Name { get; set; } = string.Empty;

	public string Path { get; set; } = string.Empty;

	public string? Purpose { get; set; }

	public int FileCount { get; set; }

	public int SubfolderCount { get; set; }
}

/// <summary>
/// One audited action; Category and Content are optional, the other fields are always set.
/// </summary>
public sealed record AuditEntry(DateTimeOffset Timestamp, string Action, string Workspace, string? Category, string? Content, string Result);

/// <summary>
/// RulesHash may be null; the consent runs from GrantedAt to ExpiresAt.
/// </summary>
public sealed record WorkspaceConsent(string WorkspacePath, string? RulesHash, DateTimeOffset GrantedAt, DateTimeOffset ExpiresAt);
