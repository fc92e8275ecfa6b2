namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>A workspace: an internal one under the assistant's root or an external folder.</summary>
public sealed record UnifiedWorkspace
{
	public string Id { get; init; } = string.Empty;

	public string Name { get; init; } = string.Empty;

	public string? Alias { get; init; }

	public string Path { get; init; } = string.Empty;

	public WorkspaceKind Kind { get; init; }

	public WorkspaceType Type { get; init; }

	public string? Description { get; init; }

	public bool HasContext { get; init; }

	public bool IsDefault { get; init; }

	public DateTimeOffset CreatedAt { get; init; }

	public PathConsentLevel ConsentLevel { get; init; }

	/// <summary>Gets the folder of the workspace (the desktop picker shows it).</summary>
	public string RootPath => Path;

	/// <summary>Gets where the workspace comes from, as the text the desktop picker compares.</summary>
	public string Origin => Path;
}

/// <summary>A folder outside the assistant's root that the user allowed it to use.</summary>
public sealed record ExternalWorkspace
{
	public string Path { get; init; } = string.Empty;

	public string? Alias { get; init; }

	public string Name { get; init; } = string.Empty;

	public WorkspaceType Type { get; init; }

	public bool HasContext { get; init; }

	public DateTimeOffset RegisteredAt { get; init; }

	public PathConsentLevel ConsentLevel { get; init; }
}

public sealed class WorkingDirectoryOptions
{
	/// <summary>Gets or sets the assistant's root folder; a leading "~/" means the home folder.</summary>
	public string RootPath { get; set; } = "~/.ifassistant";
}

public sealed record WorkspaceInfo;

public sealed record FileMetadata;

public sealed record DiskUsage;
