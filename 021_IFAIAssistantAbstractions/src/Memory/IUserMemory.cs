namespace IF.AI.Assistant.Abstractions.Memory;

/// <summary>
/// The user's profile, facts, preferences, workspace history and consents.
/// </summary>
public interface IUserMemory
{
	/// <summary>User profile.</summary>
	UserProfile Profile { get; }

	/// <summary>Updates the profile.</summary>
	Task UpdateProfileAsync(Action<UserProfile> update, CancellationToken ct = default);

	/// <summary>Stores a fact.</summary>
	Task<MemoryWriteResult> RememberAsync(string fact, MemoryCategory category, string sourceWorkspace, CancellationToken ct = default);

	/// <summary>Stores a value under a key.</summary>
	Task<MemoryWriteResult> RememberByKeyAsync(string key, string value, MemoryCategory category, string sourceWorkspace, CancellationToken ct = default);

	/// <summary>Recalls facts on a topic.</summary>
	IReadOnlyList<UserFact> Recall(string topic);

	/// <summary>Recalls facts of a category.</summary>
	IReadOnlyList<UserFact> RecallByCategory(MemoryCategory category);

	/// <summary>Forgets facts on a topic.</summary>
	Task<int> ForgetAsync(string topic, CancellationToken ct = default);

	/// <summary>Records access to a workspace.</summary>
	Task RecordWorkspaceAccessAsync(string workspacePath, CancellationToken ct = default);

	/// <summary>Returns recently accessed workspaces.</summary>
	IReadOnlyList<WorkspaceAccess> GetRecentWorkspaces(int maxResults = 10);

	/// <summary>Returns a preference value.</summary>
	string? GetPreference(string key);

	/// <summary>Sets a preference value.</summary>
	Task SetPreferenceAsync(string key, string value, CancellationToken ct = default);

	/// <summary>True when consent is granted for the workspace.</summary>
	bool HasConsent(string workspacePath);

	/// <summary>Grants consent for a workspace.</summary>
	Task GrantConsentAsync(string workspacePath, string rulesHash, CancellationToken ct = default);

	/// <summary>Revokes consent for a workspace.</summary>
	Task RevokeConsentAsync(string workspacePath, CancellationToken ct = default);

	/// <summary>Returns workspaces with consent.</summary>
	IReadOnlyList<WorkspaceConsent> GetConsentedWorkspaces();

	/// <summary>Returns the audit trail.</summary>
	IReadOnlyList<AuditEntry> GetAuditTrail(int maxEntries = 100);

	/// <summary>Exports the memory.</summary>
	Task<MemorySnapshot> ExportAsync(CancellationToken ct = default);

	/// <summary>Loads the memory.</summary>
	Task LoadAsync(CancellationToken ct = default);

	/// <summary>Saves the memory.</summary>
	Task SaveAsync(CancellationToken ct = default);

	/// <summary>Validates the storage.</summary>
	Task<StorageDiagnostic> ValidateStorageAsync(CancellationToken ct = default);
}
