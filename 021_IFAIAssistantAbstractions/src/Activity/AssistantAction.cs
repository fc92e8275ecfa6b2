using System.Diagnostics.CodeAnalysis;

namespace IF.AI.Assistant.Abstractions.Activity;

/// <summary>
/// Represents an action performed by the assistant during a conversation.
/// Used for tracking and displaying what actions the assistant took.
/// </summary>
public record AssistantAction
{
	/// <summary>
	/// Human-readable description of the action (e.g., "Searched for test results").
	/// </summary>
	public required string Description { get; init; }

	/// <summary>
	/// Category of the action for icon selection.
	/// </summary>
	public required ActionCategory Category { get; init; }

	/// <summary>
	/// Whether the action succeeded.
	/// </summary>
	public bool Success { get; init; } = true;

	/// <summary>
	/// Optional additional details (e.g., number of results, byte count).
	/// </summary>
	public string? Details { get; init; }

	/// <summary>
	/// Optional duration of the action.
	/// </summary>
	public TimeSpan? Duration { get; init; }
}
