/*
 * Record of one action the assistant took, with its category and optional details and timing.
 */
namespace IF.Assistant.Abstractions.Activity;

public record AssistantAction
{
    public required string Description { get; init; }
    public required ActionCategory Category { get; init; }
    /// <summary>
    /// An action counts as successful unless an initializer sets this to false.
    /// </summary>
    public bool Success { get; init; } = true;
    public string? Details { get; init; }
    public TimeSpan? Duration { get; init; }
}
