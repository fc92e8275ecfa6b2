namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// Creates, lists and deletes workspaces.
/// </summary>
public interface IWorkspaceManager
{
	/// <summary>Creates a workspace.</summary>
	Task<WorkspaceInfo> CreateAsync(string name, string? description = null, CancellationToken ct = default);

	/// <summary>Lists workspaces.</summary>
	Task<IReadOnlyList<WorkspaceInfo>> ListAsync(CancellationToken ct = default);

	/// <summary>Returns a workspace by id.</summary>
	Task<WorkspaceInfo?> GetAsync(string workspaceId, CancellationToken ct = default);

	/// <summary>Deletes a workspace.</summary>
	Task<bool> DeleteAsync(string workspaceId, CancellationToken ct = default);

	/// <summary>Returns the working directory of a workspace.</summary>
	IWorkingDirectory GetWorkingDirectory(string? workspaceId = null);
}
