namespace IF.AI.Assistant.Abstractions.Personality;

/// <summary>What the system prompt is built from besides the persona.</summary>
public sealed record PersonalityContext
{
	public string? UserName { get; init; }

	public string? WorkspaceName { get; init; }

	public string? WorkspacePath { get; init; }

	public string? WorkspaceRules { get; init; }

	public string? WorkspaceStructure { get; init; }

	public string? ContextFolderContents { get; init; }

	/// <summary>Gets conventions imported from a third-party instruction file, when no workspace rules exist.</summary>
	public string? ImportedConventions { get; init; }

	public string? ImportedConventionsSource { get; init; }

	public IReadOnlyList<string>? LearnedPatterns { get; init; }

	public IReadOnlyList<string>? RecentTopics { get; init; }

	public IReadOnlyList<string>? UserPreferences { get; init; }

	public bool ThinkingEnabled { get; init; }

	public bool VoiceEnabled { get; init; }
}

public sealed record PersonalityTraits
{
	public FormalityLevel Formality { get; init; } = FormalityLevel.Medium;

	public WitLevel Wit { get; init; } = WitLevel.Medium;

	public ProactivityLevel Proactivity { get; init; } = ProactivityLevel.Medium;

	public bool AllowBanter { get; init; }

	public bool AllowPersonalReferences { get; init; }
}

/// <summary>Instructions imported from a third-party file in the workspace.</summary>
public sealed record VendorImportResult
{
	public string Content { get; init; } = string.Empty;

	/// <summary>Gets the file's path relative to the workspace, with forward slashes.</summary>
	public string SourceFile { get; init; } = string.Empty;
}
