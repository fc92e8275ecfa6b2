using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Trust;

namespace IF.AI.Assistant.Abstractions;

/// <summary>The answer of one assistant or backend call.</summary>
public sealed record AssistantResponse
{
	public string Content { get; init; } = string.Empty;

	public ResponseSource Source { get; init; }

	public IReadOnlyList<ToolInvocation> ToolInvocations { get; init; } = Array.Empty<ToolInvocation>();

	public int PromptTokens { get; init; }

	public int ResponseTokens { get; init; }

	public int TotalTokens => PromptTokens + ResponseTokens;

	public static AssistantResponse Success(string content, ResponseSource source) => new() { Content = content, Source = source };
}

/// <summary>One tool call made while answering.</summary>
public sealed record ToolInvocation
{
	public string ToolName { get; init; } = string.Empty;

	public object? Parameters { get; init; }

	public ToolResult? Result { get; init; }

	public long ExecutionTimeMs { get; init; }
}

public sealed class ToolExecutingEventArgs(string toolName, object? parameters, bool isSummarizable) : EventArgs
{
	public string ToolName { get; } = toolName;

	public object? Parameters { get; } = parameters;

	/// <summary>Gets a value indicating whether the tool can describe its action (IToolWithActionSummary).</summary>
	public bool IsSummarizable { get; } = isSummarizable;
}

public sealed class ToolExecutedEventArgs(ToolInvocation invocation) : EventArgs
{
	public ToolInvocation Invocation { get; } = invocation;
}

/// <summary>Parameters of a tool that takes none.</summary>
public sealed class EmptyParameters
{
	public static readonly EmptyParameters Instance = new();
}

/// <summary>Base of a typed tool: the untyped call is forwarded with its parameters cast (a fresh instance when they are missing or of another type).</summary>
public abstract class ToolBase<TParameters> : ITool<TParameters>
	where TParameters : class, new()
{
	public abstract string Name { get; }

	public abstract string Description { get; }

	public Type ParameterType => typeof(TParameters);

	public abstract Task<ToolResult> ExecuteAsync(TParameters parameters, CancellationToken cancellationToken = default);

	public Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default) =>
		ExecuteAsync(parameters as TParameters ?? new TParameters(), cancellationToken);
}

public sealed class PromptQueuedEventArgs : EventArgs
{
	public string Prompt { get; init; } = string.Empty;

	public int QueueCount { get; init; }
}

/// <summary>Raised when a train's state or input queue changes.</summary>
public sealed class QueueStateChangedEventArgs : EventArgs
{
}

/// <summary>A snapshot of one train for the mind's catalog.</summary>
public sealed record TrainCatalogEntry
{
	public string TrainId { get; init; } = string.Empty;

	public string DisplayName { get; init; } = string.Empty;

	public string WorkspaceId { get; init; } = string.Empty;

	public string WorkspaceName { get; init; } = string.Empty;

	public AssistantState Phase { get; init; }

	public NonceWrappedString? OpenTask { get; init; }

	public NonceWrappedString? RollingSummary { get; init; }

	public int QueuedInputCount { get; init; }

	public DateTimeOffset LastActivity { get; init; }
}

public sealed class TrainEventArgs(string trainId, IAssistant train, UnifiedWorkspace workspace) : EventArgs
{
	public string TrainId { get; } = trainId;

	public IAssistant Train { get; } = train;

	public UnifiedWorkspace Workspace { get; } = workspace;
}

/// <summary>A request to the cloud brain, sent as JSON: prompt, history and system prompt.</summary>
public sealed record CloudBrainRequest
{
	public string Prompt { get; init; } = string.Empty;

	public IReadOnlyList<ChatMessage> History { get; init; } = Array.Empty<ChatMessage>();

	public string? SystemPrompt { get; init; }
}

/// <summary>One setting an adapter exposes.</summary>
public sealed class ConfigurationOption(
	string key,
	string description,
	ConfigurationOptionType type,
	object? defaultValue,
	object? currentValue,
	bool isRequired,
	IReadOnlyList<object>? allowedValues = null,
	object? minValue = null,
	object? maxValue = null)
{
	public string Key { get; } = key;

	public string Description { get; } = description;

	public ConfigurationOptionType Type { get; } = type;

	public object? DefaultValue { get; } = defaultValue;

	public object? CurrentValue { get; } = currentValue;

	public bool IsRequired { get; } = isRequired;

	public IReadOnlyList<object>? AllowedValues { get; } = allowedValues;

	public object? MinValue { get; } = minValue;

	public object? MaxValue { get; } = maxValue;
}
