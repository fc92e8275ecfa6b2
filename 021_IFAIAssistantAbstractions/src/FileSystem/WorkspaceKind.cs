namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// Whether a workspace lives outside or inside the assistant's storage.
/// </summary>
public enum WorkspaceKind
{
	/// <summary>External workspace.</summary>
	External = 0,

	/// <summary>Internal workspace.</summary>
	Internal = 1,
	Virtual = 2,
}
