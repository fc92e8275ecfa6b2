namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// Detected type of a workspace.
/// </summary>
public enum WorkspaceType
{
	/// <summary>Unknown.</summary>
	Unknown = 0,

	/// <summary>Git repository.</summary>
	GitRepository = 1,

	/// <summary>.NET solution.</summary>
	DotNetSolution = 2,

	/// <summary>.NET project.</summary>
	DotNetProject = 3,

	/// <summary>Node project.</summary>
	NodeProject = 4,

	/// <summary>Python project.</summary>
	PythonProject = 5,

	/// <summary>Plain folder.</summary>
	Folder = 6,
	Git = 7,
	DotNet = 8,
	CSharp = 9,
	JavaScript = 10,
	Node = 11,
	Python = 12,
	General = 13,
}
