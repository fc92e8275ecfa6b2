/*
 * Appends each memory operation as one JSON line to audit.jsonl under the storage path and reads
 * the newest lines back. Writes pass through a semaphore, so concurrent calls on this instance
 * append whole lines one after another.
 */
using System.Text.Json;
using IF.AI.Assistant.Abstractions.Memory;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Security;

/// <summary>Append-only audit trail of memory operations, one JSON line per entry in "audit.jsonl".</summary>
public sealed class AuditLogger
{
    private readonly string _path;
    private readonly ILogger _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public AuditLogger(string storagePath, ILogger logger)
    {
        _path = Path.Combine(storagePath, "audit.jsonl");
        _logger = logger;
    }

    public async Task LogAsync(string action, string workspace, string? category, string? content, string result, CancellationToken ct = default)
    {
        // The entry is serialized before waiting on the gate, so the locked section covers only
        // the file append.
        var line = JsonSerializer.Serialize(new AuditEntry(DateTimeOffset.UtcNow, action, workspace, category, content, result));
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The folder is created on every write, so a deleted storage directory is made again.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            await File.AppendAllTextAsync(_path, line + "\n", ct).ConfigureAwait(false);
        }
        catch (IOException ex)
        {
            // The trail never blocks the operation it records.
            _logger?.LogWarning(ex, "Audit entry for {Action} was not written", action);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>The most recent entries, oldest first; unreadable lines are skipped.</summary>
    public IReadOnlyList<AuditEntry> GetAuditTrail(int maxEntries = 100)
    {
        if (maxEntries <= 0 || !File.Exists(_path))
            return [];
        var entries = new List<AuditEntry>();
        foreach (var line in File.ReadLines(_path))
        {
            try
            {
                // A line that fails to parse is dropped, and a line reading null gives no entry.
                if (JsonSerializer.Deserialize<AuditEntry>(line) is { } entry)
                    entries.Add(entry);
            }
            catch (JsonException)
            {
            }
        }
        // Keeps the last maxEntries parsed entries. For example, 250 readable lines with
        // maxEntries 100 skip the first 150 and return entries 151 to 250.
        return entries.Skip(Math.Max(0, entries.Count - maxEntries)).ToList();
    }
}
