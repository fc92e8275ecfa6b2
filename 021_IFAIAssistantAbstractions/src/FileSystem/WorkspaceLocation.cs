namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// Storage location within a working directory.
/// </summary>
public enum WorkspaceLocation
{
	/// <summary>Files.</summary>
	Files = 0,

	/// <summary>Cache.</summary>
	Cache = 1,

	/// <summary>Data.</summary>
	Data = 2,

	/// <summary>Global.</summary>
	Global = 3,
}
