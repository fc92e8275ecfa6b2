using System.Text.Json;

namespace IF.Assistant.Abstractions;

/// <summary>
/// Metadata, ToolCallId and FollowUpMessages default to null; only Success and Content must be
/// given.
/// </summary>
public record ToolResult(
    bool Success,
    string? Content,
    object? Metadata = null,
    // Provider-assigned id for this tool invocation, used to pair
    // tool-started and tool-completed events.
    string? ToolCallId = null,
    // Post-tool-result user messages injected into chat history after this tool
    // completes.
    List<ChatMessage>? FollowUpMessages = null
);
