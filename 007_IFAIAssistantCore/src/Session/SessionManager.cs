/*
 * Records chat sessions as JSON-lines files. Start and restore calls switch the current session.
 * Each switch takes a new generation number and maps it to the file path. BeginTurnAsync hands out
 * a SessionTarget stamped with that generation. Appends and run-state saves resolve the file
 * through the target, not through the current session. A turn begun before a switch therefore
 * keeps writing to its own file. Every public operation that touches the current session, the
 * queue or run state runs inside Locked, one at a time. The queued-input file is a separate list
 * of pending records, with one JSON line each.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using IF.AI.Assistant.Abstractions.Session;
using IF.AI.Assistant.Core.Features;

namespace IF.AI.Assistant.Core.Session;

/// <summary>
/// Keeps chat sessions as JSON-lines files under "&lt;workingDir&gt;/sessions": a header line
/// (workspace, conversation, creation time) followed by one line per message. A new session's file
/// is written on its first message. Each session's suspended run is kept beside it
/// ("&lt;session&gt;.run.json"), and queued input in "&lt;workingDir&gt;/pending-queue.jsonl".
/// </summary>
public sealed class SessionManager : ISessionManager
{
    /// <summary>
    /// 1024 * 1024 = 1,048,576 bytes. This is checked against the run-state file's length before
    /// anything is read.
    /// </summary>
    private const long MaxRunStateBytes = 1024 * 1024;

    /// <summary>
    /// Null properties are left out of the written lines. Headers and messages read back with the
    /// same options.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    private readonly string _sessionsDirectory;
    private readonly string _queuePath;
    private readonly SessionOptions _options;
    /// <summary>
    /// This gate makes Locked sections run one at a time. It is not reentrant, so code inside a
    /// Locked action must not await another Locked method.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>The file of every session started or restored, by generation.</summary>
    private readonly Dictionary<long, string> _paths = new();
    /// <summary>
    /// Increases with each Switch, so the first session gets generation 1.
    /// </summary>
    private long _generation;
    private string? _workspaceId;

    public SessionManager(string workingDirectory, SessionOptions options)
    {
        _sessionsDirectory = Path.Combine(workingDirectory, "sessions");
        _queuePath = Path.Combine(workingDirectory, "pending-queue.jsonl");
        _options = options ?? new SessionOptions();
    }

    public string? CurrentSessionPath { get; private set; }

    public int MessageCount { get; private set; }

    public string? CurrentConversationId { get; private set; }

    public Task<string> StartNewSessionAsync(string workspaceId, string conversationId, CancellationToken cancellationToken = default) =>
        Locked(() =>
        {
            // The timestamp plus a GUID keeps names unique. No file is created here; the first
            // append writes it with its header.
            var path = Path.Combine(_sessionsDirectory, $"session-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.jsonl");
            Switch(path, workspaceId, conversationId, 0);
            // Returns the file name without ".jsonl", which RestoreSessionByNameAsync accepts.
            return Task.FromResult(Path.GetFileNameWithoutExtension(path));
        }, cancellationToken);

    public async Task<IReadOnlyList<SessionMessage>> RestoreLastSessionAsync(CancellationToken cancellationToken = default) =>
        await ListSessionsAsync().ConfigureAwait(false) is [var newest, ..] ? await RestoreFileAsync(newest.FilePath, cancellationToken).ConfigureAwait(false) : [];

    /// <summary>Restores the session at a 1-based position of <see cref="ListSessionsAsync"/> (newest first).</summary>
    public async Task<IReadOnlyList<SessionMessage>> RestoreSessionAsync(int index, CancellationToken cancellationToken = default)
    {
        var sessions = await ListSessionsAsync().ConfigureAwait(false);
        // Index 1 is the newest session. Out-of-range values throw before anything is restored.
        if (index < 1 || index > sessions.Count)
            throw new ArgumentOutOfRangeException(nameof(index), index, $"There is no session {index}; {sessions.Count} saved.");
        return await RestoreFileAsync(sessions[index - 1].FilePath, cancellationToken).ConfigureAwait(false);
    }

    public Task<IReadOnlyList<SessionMessage>> RestoreSessionByNameAsync(string sessionName, CancellationToken cancellationToken = default)
    {
        // Only the final name component is kept, with its extension dropped. So "session-x" and
        // "session-x.jsonl" both map to the same file inside the sessions directory.
        var path = Path.Combine(_sessionsDirectory, Path.GetFileNameWithoutExtension(sessionName) + ".jsonl");
        if (!File.Exists(path))
            throw new FileNotFoundException($"No session named '{sessionName}'.", path);
        return RestoreFileAsync(path, cancellationToken);
    }

    public Task<SessionTarget> BeginTurnAsync(CancellationToken cancellationToken = default) =>
        Locked(() =>
        {
            if (CurrentSessionPath == null)
                throw new InvalidOperationException("No session has been started or restored.");
            // A null existing path tells the caller the file has not been written yet. The
            // workspace and conversation are captured now so the first append can write the
            // header.
            var existing = File.Exists(CurrentSessionPath) ? CurrentSessionPath : null;
            return Task.FromResult(new SessionTarget(_generation, existing, _workspaceId, CurrentConversationId, this));
        }, cancellationToken);

    public Task AppendMessageAsync(SessionTarget target, SessionMessage message) => AppendAsync(target, [message]);

    public Task AppendExchangeAsync(SessionTarget target, SessionMessage userMessage, SessionMessage assistantMessage, IEnumerable<SessionMessage>? toolCalls = null) =>
        AppendAsync(target, [userMessage, .. toolCalls ?? [], assistantMessage]);

    public Task<IReadOnlyList<SessionInfo>> ListSessionsAsync()
    {
        var sessions = new List<SessionInfo>();
        if (Directory.Exists(_sessionsDirectory))
        {
            foreach (var path in Directory.EnumerateFiles(_sessionsDirectory, "*.jsonl"))
            {
                // Files that cannot be read or parsed are skipped silently. This method does not
                // take the gate.
                if (TryRead(path, out var header, out var messages))
                {
                    sessions.Add(new SessionInfo
                    {
                        FilePath = path,
                        CreatedAt = header.CreatedAt.LocalDateTime,
                        MessageCount = messages.Count(IsConversation),
                        FirstUserMessage = messages.FirstOrDefault(m => m.Role == "user")?.Content,
                        WorkspaceId = header.WorkspaceId,
                    });
                }
            }
        }
        return Task.FromResult<IReadOnlyList<SessionInfo>>(sessions.OrderByDescending(s => s.CreatedAt).ToList());
    }

    /// <summary>Deletes all but the newest <see cref="SessionOptions.MaxSessions"/> sessions; the current one is kept.</summary>
    public async Task CleanupOldSessionsAsync(CancellationToken cancellationToken = default)
    {
        // A negative MaxSessions counts as 0. For example, with MaxSessions 10 and 12 sessions,
        // the two oldest are deleted along with their run-state files. If one of them is the
        // current session, it is kept.
        foreach (var session in (await ListSessionsAsync().ConfigureAwait(false)).Skip(Math.Max(0, _options.MaxSessions)))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (session.FilePath == CurrentSessionPath)
                continue;
            File.Delete(session.FilePath);
            DeleteIfExists(RunStatePath(session.FilePath));
        }
    }

    public Task AppendQueuedInputAsync(QueuedInputRecord record) =>
        Locked(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_queuePath)!);
            // Each record goes on its own line; ReadQueueAsync skips blank lines.
            return File.AppendAllTextAsync(_queuePath, JsonSerializer.Serialize(record) + "\n");
        });

    public Task<IReadOnlyList<QueuedInputRecord>> RestorePendingQueueAsync() => Locked(ReadQueueAsync);

    public Task ClearPendingQueueAsync() =>
        Locked(() =>
        {
            DeleteIfExists(_queuePath);
            return Task.CompletedTask;
        });

    public Task RemoveQueuedInputAsync(string messageId) =>
        Locked(async () =>
        {
            // ReadQueueAsync is called directly because the gate is already held. Every record
            // with this id is removed. An empty result deletes the file instead of leaving it
            // empty.
            var remaining = (await ReadQueueAsync().ConfigureAwait(false)).Where(r => r.MessageId != messageId).ToList();
            if (remaining.Count == 0)
                DeleteIfExists(_queuePath);
            else
                await File.WriteAllLinesAsync(_queuePath, remaining.Select(r => JsonSerializer.Serialize(r))).ConfigureAwait(false);
        });

    public Task SaveRunStateAsync(SessionTarget target, string state, CancellationToken cancellationToken = default) =>
        Locked(() =>
        {
            // Saving goes through the target's generation. Reading and clearing use
            // CurrentSessionPath, so they act on whichever session is current then.
            var path = PathOf(target);
            Directory.CreateDirectory(_sessionsDirectory);
            return File.WriteAllTextAsync(RunStatePath(path), state, cancellationToken);
        }, cancellationToken);

    /// <summary>The current session's saved run; throws <see cref="InvalidDataException"/> when the file is over its size cap.</summary>
    public Task<string?> ReadRunStateAsync(CancellationToken cancellationToken = default) =>
        Locked(async () =>
        {
            var path = CurrentSessionPath == null ? null : RunStatePath(CurrentSessionPath);
            if (path == null || !File.Exists(path))
                return null;
            // The size is checked on disk first, so an oversized file is never loaded into memory.
            if (new FileInfo(path).Length > MaxRunStateBytes)
                throw new InvalidDataException($"Saved run state is larger than {MaxRunStateBytes} bytes.");
            return await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false);
        }, cancellationToken);

    public Task ClearRunStateAsync(CancellationToken cancellationToken = default) =>
        Locked(() =>
        {
            if (CurrentSessionPath != null)
                DeleteIfExists(RunStatePath(CurrentSessionPath));
            return Task.CompletedTask;
        }, cancellationToken);

    public ValueTask DisposeAsync()
    {
        // Any later call that waits on the gate will throw ObjectDisposedException.
        _gate.Dispose();
        return ValueTask.CompletedTask;
    }

    private Task<IReadOnlyList<SessionMessage>> RestoreFileAsync(string path, CancellationToken cancellationToken) =>
        Locked(() =>
        {
            if (!TryRead(path, out var header, out var messages))
                throw new InvalidDataException($"Session file '{path}' is unreadable.");
            // The restored count leaves out tool messages, matching what ListSessionsAsync
            // reports.
            Switch(path, header.WorkspaceId, header.ConversationId, messages.Count(IsConversation));
            return Task.FromResult<IReadOnlyList<SessionMessage>>(messages);
        }, cancellationToken);

    /// <summary>Writes to the target's session, creating its file with the header on the first message.</summary>
    private Task AppendAsync(SessionTarget target, IReadOnlyList<SessionMessage> messages) =>
        Locked(async () =>
        {
            var path = PathOf(target);
            var lines = messages.Select(m => JsonSerializer.Serialize(m, Json)).ToList();
            // Only the append that creates the file adds the header, using the workspace and
            // conversation captured in the target.
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(_sessionsDirectory);
                lines.Insert(0, JsonSerializer.Serialize(new Header(target.PendingWorkspaceId, target.PendingConversationId, DateTimeOffset.UtcNow), Json));
            }
            await File.AppendAllLinesAsync(path, lines).ConfigureAwait(false);
            // The count is kept for the current session only. Appends to a session that has since
            // been switched away from still write, but leave MessageCount alone.
            if (target.Generation == _generation)
                MessageCount += messages.Count(IsConversation);
        });

    /// <summary>
    /// Only targets issued by this instance are accepted, and only for generations it has recorded.
    /// Anything else throws SessionTargetUnavailableException.
    /// </summary>
    private string PathOf(SessionTarget target) =>
        ReferenceEquals(target.Issuer, this) && _paths.TryGetValue(target.Generation, out var path)
            ? path
            : throw new SessionTargetUnavailableException($"Session target {target.Generation} was not issued by this session manager.");

    private void Switch(string path, string? workspaceId, string? conversationId, int messageCount)
    {
        // Entries in _paths are never removed, so every target issued earlier can still be
        // resolved.
        _paths[++_generation] = path;
        CurrentSessionPath = path;
        _workspaceId = workspaceId;
        CurrentConversationId = conversationId;
        MessageCount = messageCount;
    }

    private async Task<IReadOnlyList<QueuedInputRecord>> ReadQueueAsync()
    {
        if (!File.Exists(_queuePath))
            return [];
        var records = new List<QueuedInputRecord>();
        foreach (var line in await File.ReadAllLinesAsync(_queuePath).ConfigureAwait(false))
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;
            try
            {
                records.Add(JsonSerializer.Deserialize<QueuedInputRecord>(line) ?? throw new JsonException("null record"));
            }
            catch (JsonException ex)
            {
                // Unlike session files, a single bad or null line makes the whole queue fail
                // instead of being skipped.
                throw new PendingQueueCorruptException($"Pending queue '{_queuePath}' has an invalid line: {ex.Message}");
            }
        }
        return records;
    }

    private static bool TryRead(string path, out Header header, out List<SessionMessage> messages)
    {
        header = null!;
        messages = [];
        try
        {
            var lines = File.ReadAllLines(path).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
            // Blank lines are ignored. The first remaining line must parse as a header, and one
            // bad message line makes the whole file unreadable.
            if (lines.Count == 0 || JsonSerializer.Deserialize<Header>(lines[0], Json) is not { } h)
                return false;
            header = h;
            messages = lines.Skip(1).Select(l => JsonSerializer.Deserialize<SessionMessage>(l, Json)!).ToList();
            return true;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    private static bool IsConversation(SessionMessage message) => message.Role != "tool";

    private static void DeleteIfExists(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// For example, "session-a.jsonl" becomes "session-a.run.json" in the same directory.
    /// </summary>
    private static string RunStatePath(string sessionPath) => Path.ChangeExtension(sessionPath, ".run.json");

    /// <summary>
    /// The token only cancels waiting for the gate. Once the action starts, it does not see the
    /// token unless it captured it itself.
    /// </summary>
    private async Task<T> Locked<T>(Func<Task<T>> action, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await action().ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    private Task Locked(Func<Task> action, CancellationToken cancellationToken = default) =>
        Locked(async () =>
        {
            await action().ConfigureAwait(false);
            return true;
        }, cancellationToken);

    private sealed record Header(string? WorkspaceId, string? ConversationId, DateTimeOffset CreatedAt);
}
