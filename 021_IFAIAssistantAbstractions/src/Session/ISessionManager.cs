/*
 * Declares persistence of conversation sessions. It starts a session for a workspace id and
 * conversation id, and restores the last session, or one chosen by index or by name, as a message
 * list. It also appends messages, lists and cleans up sessions, keeps a queue of pending inputs
 * and stores a run-state string. Because it extends IAsyncDisposable, its owner releases it with
 * await using or DisposeAsync.
 */
namespace IF.AI.Assistant.Abstractions.Session;

public interface ISessionManager : IAsyncDisposable
{
    string? CurrentSessionPath { get; }

    int MessageCount { get; }

    string? CurrentConversationId { get; }

    Task<string> StartNewSessionAsync(string workspaceId, string conversationId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<SessionMessage>> RestoreLastSessionAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<SessionMessage>> RestoreSessionAsync(int index, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<SessionMessage>> RestoreSessionByNameAsync(string sessionName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the SessionTarget type that AppendMessageAsync, AppendExchangeAsync and
    /// SaveRunStateAsync take as their first argument.
    /// </summary>
    Task<SessionTarget> BeginTurnAsync(CancellationToken cancellationToken = default);

    Task AppendMessageAsync(SessionTarget target, SessionMessage message);

    /// <summary>
    /// toolCalls may be null; this method, the other append method and the queue methods take no
    /// cancellation token.
    /// </summary>
    Task AppendExchangeAsync(SessionTarget target, SessionMessage userMessage, SessionMessage assistantMessage, IEnumerable<SessionMessage>? toolCalls = null);

    Task<IReadOnlyList<SessionInfo>> ListSessionsAsync();

    Task CleanupOldSessionsAsync(CancellationToken cancellationToken = default);

    Task AppendQueuedInputAsync(QueuedInputRecord record);

    Task<IReadOnlyList<QueuedInputRecord>> RestorePendingQueueAsync();

    Task ClearPendingQueueAsync();

    Task RemoveQueuedInputAsync(string messageId);

    Task SaveRunStateAsync(SessionTarget target, string state, CancellationToken cancellationToken = default);

    Task<string?> ReadRunStateAsync(CancellationToken cancellationToken = default);

    Task ClearRunStateAsync(CancellationToken cancellationToken = default);
}

public enum SessionRestoreStatus
{
    Ok,

    WorkspaceUnavailable,

    WorkspaceIdInvalid
}
