namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// Manages external and internal workspaces together.
/// </summary>
public interface IUnifiedWorkspaceManager
{
	/// <summary>Workspaces added as references.</summary>
	IReadOnlyList<UnifiedWorkspace> ReferenceWorkspaces { get; }

	/// <summary>Lists all workspaces.</summary>
	Task<IReadOnlyList<UnifiedWorkspace>> ListAllAsync(CancellationToken ct = default);

	/// <summary>Registers an external workspace.</summary>
	Task<UnifiedWorkspace> RegisterExternalAsync(
		string path,
		string? alias = null,
		PathConsentLevel consentLevel = PathConsentLevel.Persistent,
		CancellationToken ct = default);

	/// <summary>Unregisters an external workspace.</summary>
	Task<bool> UnregisterExternalAsync(string nameOrAliasOrPath, CancellationToken ct = default);

	/// <summary>Creates an internal workspace.</summary>
	Task<UnifiedWorkspace> CreateInternalAsync(string name, string? description = null, CancellationToken ct = default);

	/// <summary>Deletes an internal workspace.</summary>
	Task<bool> DeleteInternalAsync(string nameOrId, CancellationToken ct = default);

	/// <summary>True when the path lies in a known workspace.</summary>
	bool IsPathAllowed(string absolutePath);

	/// <summary>True when the path may be written.</summary>
	bool IsPathWritable(string absolutePath);

	/// <summary>Returns the workspace containing the path.</summary>
	UnifiedWorkspace? GetWorkspaceForPath(string absolutePath);

	/// <summary>Adds a workspace as a reference.</summary>
	Task<UnifiedWorkspace> AddReferenceAsync(string pathOrAliasOrId, CancellationToken ct = default);

	/// <summary>Removes a reference workspace.</summary>
	Task<bool> RemoveReferenceAsync(string pathOrAliasOrId, CancellationToken ct = default);

	/// <summary>Renames a workspace.</summary>
	Task<UnifiedWorkspace> RenameAsync(string nameOrAliasOrId, string newName, CancellationToken ct = default);

	/// <summary>Initializes the manager.</summary>
	Task InitializeAsync(CancellationToken ct = default);

	/// <summary>Resolves a path relative to the workspace.</summary>
	string ResolvePath(UnifiedWorkspace workspace, string relativePath);
}
