namespace IF.AI.Assistant.Abstractions.Session;

/// <summary>One persisted session entry; Role is "user", "assistant", "system" or "tool".</summary>
public sealed record SessionMessage
{
	public string Role { get; init; } = string.Empty;

	public string Content { get; init; } = string.Empty;

	public DateTimeOffset Timestamp { get; init; } = DateTimeOffset.UtcNow;

	public string? ToolName { get; init; }

	public string? ToolInput { get; init; }

	public object? ToolOutput { get; init; }

	/// <summary>A tool step: the tool's name, its serialized input and its output.</summary>
	public static SessionMessage Tool(string toolName, string? input, object? output) =>
		new() { Role = "tool", ToolName = toolName, ToolInput = input, ToolOutput = output };
}
