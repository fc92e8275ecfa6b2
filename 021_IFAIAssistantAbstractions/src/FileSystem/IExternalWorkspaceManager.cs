namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// Manages workspaces outside the assistant's own storage.
/// </summary>
public interface IExternalWorkspaceManager
{
	/// <summary>Currently registered workspaces.</summary>
	IReadOnlyList<ExternalWorkspace> RegisteredWorkspaces { get; }

	/// <summary>Registers an external workspace.</summary>
	Task<ExternalWorkspace> RegisterAsync(
		string path,
		string? alias = null,
		PathConsentLevel consentLevel = PathConsentLevel.SessionOnly,
		CancellationToken ct = default);

	/// <summary>Initializes the manager.</summary>
	Task InitializeAsync(CancellationToken ct = default);

	/// <summary>Unregisters a workspace by path or alias.</summary>
	Task<bool> UnregisterAsync(string pathOrAlias, CancellationToken ct = default);

	/// <summary>True when the path lies in a registered workspace.</summary>
	bool IsPathAllowed(string absolutePath);
}
