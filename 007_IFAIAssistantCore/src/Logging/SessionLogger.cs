/*
 * Records one chat session as a JSON file under the workspace's data folder, so that every user
 * message, reply, tool call, error or system event ends up on disk. Each public Log method builds
 * a SessionLogEntry and passes it to AddEntry. AddEntry stamps the entry, appends it to the
 * in-memory list under a lock and rewrites the whole file. After Dispose, later entries are
 * silently dropped.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IF.AI.Assistant.Core.Logging;

/// <summary>
/// Logs conversation history in JSON format.
/// </summary>
public sealed class SessionLogger : IDisposable
{
    /// <summary>
    /// Entries leave their null properties out of the file, so each entry type writes only its own
    /// fields. Names are camelCase, for example TokenCount becomes tokenCount.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly string _logDirectory;
    private readonly string _sessionId;
    /// <summary>
    /// Holds every entry from this session in order. The lock guards every read and write, and each
    /// save serializes the whole list.
    /// </summary>
    private readonly List<SessionLogEntry> _entries = new();
    private readonly object _lock = new();
    private bool _disposed;

    public SessionLogger(string workspaceDataPath, string? sessionId = null)
    {
        // With no id given, this uses the first 8 hex digits of a new GUID without dashes.
        _sessionId = sessionId ?? Guid.NewGuid().ToString("N").Substring(0, 8);
        // The folder name uses the local date at construction, so a session that runs past
        // midnight stays in the first day's folder.
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd");
        _logDirectory = Path.Combine(workspaceDataPath, "logs", "sessions", timestamp);

        Directory.CreateDirectory(_logDirectory);
    }

    public string SessionId => _sessionId;
    public string LogFilePath => Path.Combine(_logDirectory, $"session-{_sessionId}.json");

    /// <summary>
    /// Log a user message.
    /// </summary>
    public void LogUserMessage(string message)
    {
        AddEntry(new SessionLogEntry
        {
            Type = "user_message",
            Content = message
        });
    }

    /// <summary>
    /// Log an assistant response.
    /// </summary>
    public void LogAssistantResponse(string response, int? tokenCount = null, TimeSpan? duration = null)
    {
        // The cast to long truncates, so a duration of 12.9 ms is stored as 12.
        AddEntry(new SessionLogEntry
        {
            Type = "assistant_response",
            Content = response,
            TokenCount = tokenCount,
            DurationMs = (long?)duration?.TotalMilliseconds
        });
    }

    /// <summary>
    /// Log a tool call.
    /// </summary>
    public void LogToolCall(string toolName, object? parameters, object? result, bool success, TimeSpan? duration = null)
    {
        // Arguments are turned into JsonElement values now, so later changes to those objects do
        // not change the logged entry.
        AddEntry(new SessionLogEntry
        {
            Type = "tool_call",
            ToolName = toolName,
            Parameters = parameters != null ? SerializeToElement(parameters) : null,
            Result = result != null ? SerializeToElement(result) : null,
            Success = success,
            DurationMs = (long?)duration?.TotalMilliseconds
        });
    }

    /// <summary>
    /// Log an error.
    /// </summary>
    public void LogError(string message, string? context = null, Exception? exception = null)
    {
        AddEntry(new SessionLogEntry
        {
            Type = "error",
            Content = message,
            Context = context,
            ErrorType = exception?.GetType().Name,
            ErrorMessage = exception?.Message,
            StackTrace = exception?.StackTrace
        });
    }

    /// <summary>
    /// Log a system event.
    /// </summary>
    public void LogSystemEvent(string eventType, string? details = null)
    {
        AddEntry(new SessionLogEntry
        {
            Type = "system",
            EventType = eventType,
            Content = details
        });
    }

    private void AddEntry(SessionLogEntry entry)
    {
        // Entries are timestamped in UTC, while the folder date is local time.
        if (_disposed) return;

        entry.Timestamp = DateTime.UtcNow;
        entry.SessionId = _sessionId;

        lock (_lock)
        {
            _entries.Add(entry);
            // The save runs inside the lock so that the list cannot change while it is being
            // serialized. Each save rewrites the whole file, so it grows with the entry count.
            Save();
        }
    }

    private void Save()
    {
        try
        {
            // StartTime is the first entry's timestamp; the current time is used only when the
            // list is empty.
            var log = new SessionLog
            {
                SessionId = _sessionId,
                StartTime = _entries.FirstOrDefault()?.Timestamp ?? DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow,
                EntryCount = _entries.Count,
                Entries = _entries
            };

            var json = JsonSerializer.Serialize(log, JsonOptions);
            // The file is overwritten, not appended to, so it always holds one complete JSON
            // document. Write errors are swallowed below, and the entry stays in memory.
            File.WriteAllText(LogFilePath, json);
        }
        catch
        {
            // Non-critical - don't let logging failures affect the application
        }
    }

    /// <summary>
    /// Serialize an object to JsonElement for storage.
    /// </summary>
    private static JsonElement? SerializeToElement(object? value)
    {
        try
        {
            var json = JsonSerializer.Serialize(value, JsonOptions);
            var doc = JsonDocument.Parse(json);
            // Clone lets the element outlive its JsonDocument. If serializing fails, null is
            // returned and the field is left out of the file.
            return doc.RootElement.Clone();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Get all entries in this session.
    /// </summary>
    public IReadOnlyList<SessionLogEntry> GetEntries()
    {
        lock (_lock)
        {
            // Callers get a copy of the list, but the entry objects inside it are the same live
            // objects.
            return _entries.ToList();
        }
    }

    public void Dispose()
    {
        if (_disposed) return;

        lock (_lock)
        {
            if (_entries.Count > 0)
            {
                // This runs back through AddEntry, which takes _lock again; C# lock is reentrant
                // on the same thread, so this does not deadlock.
                LogSystemEvent("session_end", "Session closed");
                Save();
            }

            _disposed = true;
        }
    }
}

public sealed class SessionLog
{
    public string SessionId { get; set; } = "";
    public DateTime StartTime { get; set; }
    public DateTime LastUpdated { get; set; }
    public int EntryCount { get; set; }
    public List<SessionLogEntry> Entries { get; set; } = new();
}

public sealed class SessionLogEntry
{
    public DateTime Timestamp { get; set; }
    public string SessionId { get; set; } = "";
    public string Type { get; set; } = "";
    public string? Content { get; set; }
    public string? Context { get; set; }

    // Tool call specific
    public string? ToolName { get; set; }
    public JsonElement? Parameters { get; set; }
    public JsonElement? Result { get; set; }
    /// <summary>
    /// Being nullable, Success is written only for tool calls, and a false value is still written.
    /// </summary>
    public bool? Success { get; set; }

    // Response specific
    public int? TokenCount { get; set; }
    public long? DurationMs { get; set; }

    // Error specific
    public string? ErrorType { get; set; }
    public string? ErrorMessage { get; set; }
    public string? StackTrace { get; set; }

    // System event specific
    public string? EventType { get; set; }
}
