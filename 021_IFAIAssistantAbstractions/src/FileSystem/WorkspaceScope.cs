namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// Role of a workspace in the session.
/// </summary>
public enum WorkspaceScope
{
	/// <summary>Active workspace.</summary>
	Active = 0,

	/// <summary>Reference workspace.</summary>
	Reference = 1,
}
