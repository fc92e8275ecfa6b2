using System;

namespace IF.AI.Assistant.Abstractions.Session;

/// <summary>
/// Describes a session file on disk.
/// </summary>
public record SessionInfo
{
    /// <summary>Path to the session file.</summary>
    public required string FilePath { get; init; }

    /// <summary>Timestamp at which the session was created.</summary>
    public required DateTime CreatedAt { get; init; }

    /// <summary>Number of conversation messages in the file.</summary>
    public required int MessageCount { get; init; }

    /// <summary>
    /// Content of the first user message.
    /// May be <c>null</c> for sessions that contain no user messages.
    /// </summary>
    public string? FirstUserMessage { get; init; }

    /// <summary>Workspace identifier.</summary>
    public string? WorkspaceId { get; init; }
}
