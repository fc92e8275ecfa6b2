using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// Options for <see cref="FileAuditSink"/>.
/// </summary>
public sealed class FileAuditSinkOptions
{
    /// <summary>
    /// Absolute path to the directory where the JSONL files should live.
    /// The directory is created if it does not exist. Required.
    /// </summary>
    public required string RootDirectory { get; init; }

    /// <summary>
    /// Maximum age (in days) of files to retain. Files older than this are pruned
    /// during construction. Default <c>90</c>.
    /// </summary>
    /// <remarks>Set to <c>0</c> to disable pruning entirely.</remarks>
    public int RetentionDays { get; init; } = 90;
}

/// <summary>
/// JSONL-on-disk <see cref="IAuditSink"/> implementation. It is intentionally
/// tamper-evident-by-convention rather than tamper-evident-by-construction.
///
/// <para><b>File layout:</b></para>
/// <para>
/// Each day, for each distinct <see cref="AuditEvent.ApproverIdentity"/>, a new
/// file is created at <c>{RootDirectory}/audit-{sanitized-identity}-{yyyy-MM-dd}.jsonl</c>.
/// The identity is slugified: lower-cased, with runs of characters outside
/// <c>[a-z0-9_]</c> replaced by a single <c>-</c>. The date is in UTC.
/// </para>
///
/// <para><b>File format:</b></para>
/// <para>
/// One JSON object per line (JSONL). Each line is a serialised
/// <see cref="AuditEvent"/> written with System.Text.Json, enums as strings.
/// </para>
///
/// <para><b>Concurrency:</b></para>
/// <para>
/// Writes are serialised through a single async lock. After the first write
/// to a given file, the stream stays open and reused until the daily file rolls
/// over; this avoids a per-event open/close cost while still flushing after every
/// emit so events survive crashes.
/// </para>
///
/// <para><b>Retention / cleanup:</b></para>
/// <para>
/// On construction, any audit files older than <see cref="FileAuditSinkOptions.RetentionDays"/>
/// are deleted. The sweep is best-effort: a failure to delete one file is
/// logged and does not block startup.
/// </para>
///
/// <para><b>Error handling:</b></para>
/// <para>
/// IO failures during <see cref="EmitAsync"/> are logged at Error level and the
/// write is dropped. We do NOT rethrow: observability must not gate the executor.
/// Loss of an audit entry is regrettable; the agent continuing to work is mandatory.
/// </para>
/// </summary>
public sealed class FileAuditSink : IAuditSink, IDisposable
{
    /// <summary>JSON serializer options: enums written as strings, no indentation.</summary>
    private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
    {
        Converters = { new JsonStringEnumConverter() },
        WriteIndented = false,
    };

    /// <summary>UTF-8 w/o BOM.</summary>
    private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    private readonly FileAuditSinkOptions _options;
    private readonly ILogger<FileAuditSink> _logger;
    private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
    private readonly object _streamLock = new object();

    // Single currently-open stream at a time. We could keep a Dictionary<path, FileStream>
    // but the one-at-a-time pattern keeps file-handle exhaustion impossible regardless of
    // retention/rotation behaviour. Daily rollover triggers a new file (and a new handle).
    private string? _currentFilePath;
    private FileStream? _currentStream;
    private bool _disposed;

    /// <summary>
    /// Construct the sink. Creates the root directory if missing and prunes
    /// files older than <see cref="FileAuditSinkOptions.RetentionDays"/>.
    /// </summary>
    /// <param name="options">Required options. Pass <c>RootDirectory</c>.</param>
    /// <param name="logger">Optional logger; if null a <see cref="NullLogger{TCategoryName}"/> is used.</param>
    public FileAuditSink(FileAuditSinkOptions options, ILogger<FileAuditSink>? logger = null)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? (ILogger<FileAuditSink>)NullLogger<FileAuditSink>.Instance;

        if (string.IsNullOrWhiteSpace(_options.RootDirectory))
        {
            throw new ArgumentException("RootDirectory must be a non-empty path", nameof(options));
        }

        // The directory is created before pruning so the sweep's enumeration never hits a missing
        // directory on first run.
        Directory.CreateDirectory(_options.RootDirectory);

        // A RetentionDays of zero or below skips pruning; a negative value would otherwise move
        // the cutoff into the future and delete every file.
        if (_options.RetentionDays > 0)
        {
            PruneOldFiles();
        }
    }

    /// <inheritdoc />
    public async Task EmitAsync(AuditEvent auditEvent, CancellationToken cancellationToken = default)
    {
        if (auditEvent is null)
        {
            _logger.LogWarning("FileAuditSink.EmitAsync called with null event; skipping");
            return;
        }

        if (_disposed)
        {
            _logger.LogWarning("FileAuditSink.EmitAsync called after dispose; event dropped");
            return;
        }

        try
        {
            string filePath = ResolveFilePath(auditEvent);
            // The newline is added before encoding so each event takes exactly one line and the
            // whole line goes out in a single write.
            string json = JsonSerializer.Serialize(auditEvent, SerializerOptions) + "\n";
            byte[] buffer = Utf8NoBom.GetBytes(json);

            // Serialisation happens outside the lock, so only file access is serialised and slow
            // serialisation does not block other writers.
            await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                FileStream stream = OpenOrReuseStream(filePath);
                await stream.WriteAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
                // The flush after each event is what lets entries survive a crash while the stream
                // stays open between writes.
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _writeLock.Release();
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("FileAuditSink.EmitAsync cancelled");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FileAuditSink failed to write audit event for tool {ToolName}; event dropped", auditEvent.ToolName);
        }
    }

    /// <summary>
    /// Build the file path for a given event based on its approver identity and UTC date.
    /// </summary>
    private string ResolveFilePath(AuditEvent auditEvent)
    {
        string identity = SlugifyIdentity(auditEvent.ApproverIdentity);
        // Timestamp is converted to UTC before formatting, so an event just after local midnight
        // may land in the previous or next day's file.
        string date = auditEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-dd");
        string fileName = $"audit-{identity}-{date}.jsonl";
        return Path.Combine(_options.RootDirectory, fileName);
    }

    /// <summary>
    /// Open a new stream for the resolved path, or reuse the current one if the path
    /// hasn't changed (typical case — consecutive events on the same day for the
    /// same identity). Caller MUST hold _writeLock.
    /// </summary>
    private FileStream OpenOrReuseStream(string path)
    {
        lock (_streamLock)
        {
            // Path comparison ignores case; the slug is lower-cased and the date is numeric, so
            // only the root's case could differ.
            if (_currentStream is not null && string.Equals(_currentFilePath, path, StringComparison.OrdinalIgnoreCase))
            {
                return _currentStream;
            }

            // Roll over — close the old stream first so the next event in the new file
            // doesn't keep two file handles open simultaneously.
            _currentStream?.Dispose();
            // Append mode creates the file if needed and never truncates an existing day's
            // entries; ReadWrite sharing lets others read the file while it stays open.
            _currentStream = new FileStream(
                path,
                FileMode.Append,
                FileAccess.Write,
                FileShare.ReadWrite,
                bufferSize: 4096,
                useAsync: true);
            _currentFilePath = path;
            return _currentStream;
        }
    }

    /// <summary>
    /// Delete files older than <see cref="FileAuditSinkOptions.RetentionDays"/>. Best-effort:
    /// individual failures are logged but do not abort the sweep.
    /// </summary>
    private void PruneOldFiles()
    {
        try
        {
            DateTimeOffset cutoff = DateTimeOffset.UtcNow.AddDays(-_options.RetentionDays);
            IEnumerable<string> files = Directory.EnumerateFiles(_options.RootDirectory, "audit-*.jsonl", SearchOption.TopDirectoryOnly);
            List<string> toDelete = new List<string>();

            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);
                // Age is measured by last write time, not the date in the name, so a file touched
                // recently survives even if its name is old.
                if (fi.LastWriteTimeUtc < cutoff.UtcDateTime)
                {
                    toDelete.Add(file);
                }
            }

            // Deletion runs after enumeration has finished, so the directory is not changed while
            // it is being enumerated.
            foreach (string path in toDelete)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "FileAuditSink failed to prune {Path}; leaving in place", path);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "FileAuditSink pruning sweep failed; old files will remain");
        }
    }

    /// <summary>
    /// Reduce an approver identity to a filesystem-safe slug. Lower-cases, and
    /// replaces anything outside <c>[a-z0-9_]</c> with <c>-</c>. Collapses runs
    /// of <c>-</c> to a single <c>-</c> and trims leading/trailing <c>-</c>.
    /// </summary>
    internal static string SlugifyIdentity(string? identity)
    {
        if (string.IsNullOrEmpty(identity))
        {
            return "anonymous";
        }

        StringBuilder sb = new StringBuilder(identity.Length);
        bool lastWasDash = false;

        // Lower-casing happens before the check, so upper-case letters become safe letters rather
        // than dashes; non-ASCII letters still become dashes.
        foreach (char c in identity.ToLowerInvariant())
        {
            bool safe = (c >= 'a' && c <= 'z') ||
                        (c >= '0' && c <= '9') ||
                        c == '_';

            if (safe)
            {
                sb.Append(c);
                lastWasDash = false;
            }
            else
            {
                if (!lastWasDash)
                {
                    sb.Append('-');
                }
                lastWasDash = true;
            }
        }

        // Trimming can empty the slug, e.g. "@@@" gives "-" and then "", which falls back to
        // "anonymous"; distinct identities with the same slug share a file.
        string slug = sb.ToString().Trim('-');
        if (slug.Length == 0)
        {
            slug = "anonymous";
        }

        // Cap pathologically long identities so the file name stays under the
        // typical 260-char Windows MAX_PATH even under deep root paths.
        if (slug.Length > 64)
        {
            // The cut is made after trimming, so a slug cut at 64 characters may end in a dash.
            slug = slug.Substring(0, 64);
        }

        return slug;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        if (_disposed) return;
        // The flag is set before closing, so a later EmitAsync drops its event instead of
        // reopening a stream.
        _disposed = true;

        lock (_streamLock)
        {
            try
            {
                _currentStream?.Flush();
                _currentStream?.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "FileAuditSink dispose failed to close stream cleanly");
            }
            finally
            {
                _currentStream = null;
                _currentFilePath = null;
            }
        }

        _writeLock.Dispose();
    }
}
