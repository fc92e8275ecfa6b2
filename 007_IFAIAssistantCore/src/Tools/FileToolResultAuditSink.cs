using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Configuration for <see cref="FileToolResultAuditSink"/>. Bound at
    /// composition-root time — the sink does not read appsettings
    /// directly.
    /// </summary>
    public sealed class FileToolResultAuditSinkOptions
    {
        /// <summary>
        /// Root directory for the per-day JSONL files. Required.
        /// </summary>
        public required string RootDirectory { get; init; }

        /// <summary>
        /// Days of history to retain. Files whose last-write timestamp is
        /// strictly older than this many days are pruned at sink
        /// construction. <c>0 = keep forever</c>. Default 90.
        /// </summary>
        public int RetentionDays { get; init; } = 90;
    }

    /// <summary>
    /// File-backed <see cref="IToolResultAuditSink"/> that appends one
    /// JSONL record per executed tool to a per-day file under the
    /// configured root.
    ///
    /// <list type="bullet">
    ///   <item>Directory creation and pruning happen at construction;
    ///         the stream is opened lazily on first emit.</item>
    ///   <item>Per-day filename rotation — the file is re-opened when
    ///         the UTC date changes.</item>
    ///   <item>Best-effort emit: failures log, swallow, continue —
    ///         audit failures must NOT derail tool execution.</item>
    /// </list>
    ///
    /// <para>
    /// File naming: <c>tool-results-{yyyy-MM-dd}.jsonl</c> in UTC.
    /// </para>
    ///
    /// <para>
    /// Retention pruning runs once at construction: scans the directory
    /// for matching filenames, computes file age from last-write time,
    /// and deletes those older than <see cref="FileToolResultAuditSinkOptions.RetentionDays"/>.
    /// No background timer — keeps the sink deterministic in tests and
    /// avoids holding a scheduler reference.
    /// </para>
    /// </summary>
    public sealed class FileToolResultAuditSink : IToolResultAuditSink, IDisposable
    {
        /// <summary>
        /// Enum values serialise as their names rather than numbers, so a record's meaning does not
        /// depend on enum ordinal order. Indentation must stay off: a record that spans several
        /// lines would break one-record-per-line reading.
        /// </summary>
        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() },
            // No pretty printing — one JSON document per line is required
            // for JSONL. WriteIndented = false is the .NET default; kept
            // explicit for clarity.
            WriteIndented = false
        };

        /// <summary>
        /// UTF-8 encoding without BOM. The .NET default for
        /// <see cref="File.AppendAllText(string, string)"/> is also
        /// BOM-free, but we wire it explicitly so a future change to the
        /// shared default doesn't silently break JSONL line-reading
        /// downstream (some JSONL readers see the BOM as a stray token).
        /// </summary>
        private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

        /// <summary>
        /// Held by reference and read on every emit, so RootDirectory is validated only once, in
        /// the constructor.
        /// </summary>
        private readonly FileToolResultAuditSinkOptions _options;
        private readonly ILogger<FileToolResultAuditSink> _logger;
        /// <summary>
        /// Async-capable lock guarding the rotate-open-write sequence. It is disposed in Dispose,
        /// so any emit that reaches WaitAsync after that throws ObjectDisposedException, which the
        /// general catch logs and swallows.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards only the stream and path swap. It is always taken inside _writeLock on the emit
        /// path, so the two locks are always acquired in the same order.
        /// </summary>
        private readonly object _streamLock = new object();

        /// <summary>
        /// The path of the file currently held open by
        /// <see cref="_currentStream"/>. Null until the first emit. When
        /// the resolved path for an incoming event differs from this
        /// value, the stream is closed and reopened on the new path
        /// (date rotation).
        /// </summary>
        private string? _currentFilePath;

        /// <summary>
        /// Currently-open <see cref="FileStream"/> for the active day.
        /// Held open across emits to avoid syscall churn; closed at
        /// <see cref="Dispose"/>. Lock-protected via
        /// <see cref="_streamLock"/> so the date-rotation path is
        /// serialised against in-flight writes.
        /// </summary>
        private FileStream? _currentStream;

        /// <summary>
        /// A plain field with no lock or volatile read, so an emit racing with Dispose can pass the
        /// check and then fail later inside the try. That failure is logged like any other write
        /// error.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Initialises the sink. Creates the root directory if missing
        /// and prunes any per-day files older than
        /// <see cref="FileToolResultAuditSinkOptions.RetentionDays"/>.
        /// </summary>
        /// <param name="options">Required — must have a non-empty
        /// <see cref="FileToolResultAuditSinkOptions.RootDirectory"/>.</param>
        /// <param name="logger">Optional logger; defaults to
        /// <see cref="NullLogger{T}"/> for zero-wire tests.</param>
        public FileToolResultAuditSink(
            FileToolResultAuditSinkOptions options,
            ILogger<FileToolResultAuditSink>? logger = null)
        {
            // Null options throw here rather than being tolerated. Only a missing logger has a
            // fallback.
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _logger = logger ?? NullLogger<FileToolResultAuditSink>.Instance;

            // Whitespace-only paths are rejected as well as null and empty ones, before any
            // filesystem call is made.
            if (string.IsNullOrWhiteSpace(_options.RootDirectory))
            {
                throw new ArgumentException(
                    "RootDirectory must be a non-empty path", nameof(options));
            }

            // Eager directory creation. We don't defer this to first
            // emit because the prune pass below enumerates the directory
            // and would otherwise have to handle a "directory doesn't
            // exist yet" branch on a fresh install.
            Directory.CreateDirectory(_options.RootDirectory);

            // One-shot prune at construction. No background timer — see
            // class doc-comment.
            if (_options.RetentionDays > 0)
            {
                // Runs synchronously on the constructing thread. A large directory delays
                // construction, but a failed sweep never makes construction throw.
                PruneOldFiles();
            }
        }

        /// <inheritdoc />
        public async Task EmitAsync(
            ToolResultAuditEvent auditEvent,
            CancellationToken cancellationToken = default)
        {
            // A null event is logged and dropped instead of thrown, keeping the best-effort
            // contract for callers.
            if (auditEvent is null)
            {
                _logger.LogWarning(
                    "FileToolResultAuditSink.EmitAsync called with null event; skipping");
                return;
            }

            // Checked before serialising so that work is skipped after dispose. The event's tool
            // name still appears in the warning.
            if (_disposed)
            {
                _logger.LogWarning(
                    "FileToolResultAuditSink.EmitAsync called after dispose; " +
                    "event for '{Tool}' dropped",
                    auditEvent.ToolName);
                return;
            }

            try
            {
                // The file is chosen from the event's own timestamp, not the current clock. A late
                // event for yesterday therefore reopens yesterday's file and switches the stream
                // back.
                var filePath = ResolveFilePath(auditEvent);
                // A single "\n" terminator is used on every platform, so each file holds one JSON
                // document per line whatever the OS.
                var jsonLine = JsonSerializer.Serialize(auditEvent, SerializerOptions) + "\n";
                // Encoding happens outside the lock to keep the critical section limited to file
                // I/O.
                var bytes = Utf8NoBom.GetBytes(jsonLine);

                // Single-writer lock so the date-rotation check, the
                // stream open, and the write all observe a consistent
                // _currentFilePath. Without this, two concurrent emits
                // crossing UTC midnight could each open the new file
                // and tear the JSONL.
                await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    // Must run under _writeLock: it may dispose the stream another writer is about
                    // to use.
                    var stream = OpenOrReuseStream(filePath);
                    await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken)
                        .ConfigureAwait(false);
                    // Flushing after every record pushes each line out of the 4096-byte buffer
                    // immediately. A crash then loses at most the record being written, and
                    // external readers see complete lines.
                    await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    _writeLock.Release();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is a control-flow signal, not a fault.
                // Don't log as error; the event is simply dropped.
                _logger.LogDebug("FileToolResultAuditSink.EmitAsync cancelled");
            }
            catch (Exception ex)
            {
                // Best-effort contract: log + swallow so the caller's
                // tool-execution path keeps running. Losing one audit
                // record is preferable to derailing a tool call on
                // disk-full / permission-denied / disk-corruption.
                _logger.LogError(ex,
                    "FileToolResultAuditSink failed to write audit event for " +
                    "tool {ToolName}; event dropped",
                    auditEvent.ToolName);
            }
        }

        /// <summary>
        /// Builds the per-day filename from the event's UTC timestamp.
        /// Format: <c>tool-results-{yyyy-MM-dd}.jsonl</c>. Using UTC for
        /// rotation means the audit log does not "rotate" twice across DST.
        /// </summary>
        private string ResolveFilePath(ToolResultAuditEvent auditEvent)
        {
            // UtcDateTime normalises any offset first. For example, 2024-03-01T23:30-05:00 lands
            // in tool-results-2024-03-02.jsonl.
            var utcDate = auditEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-dd");
            return Path.Combine(_options.RootDirectory, $"tool-results-{utcDate}.jsonl");
        }

        /// <summary>
        /// Returns a stream open for <paramref name="path"/>, reusing
        /// the currently-open stream if the path matches, otherwise
        /// closing the old stream and opening a new one. Caller holds
        /// <see cref="_writeLock"/>.
        /// </summary>
        private FileStream OpenOrReuseStream(string path)
        {
            // Stream-level lock is taken too in case the caller invokes
            // the internal helper outside of a writeLock context in the
            // future; the cost is negligible and the safety is real.
            lock (_streamLock)
            {
                // The comparison ignores case, so paths differing only in case reuse the open
                // stream. In practice the root never changes, so only the date part can differ.
                if (_currentStream is not null &&
                    string.Equals(_currentFilePath, path, StringComparison.OrdinalIgnoreCase))
                {
                    return _currentStream;
                }

                // The old day's file is closed before the new one opens, so at most one handle is
                // ever held.
                _currentStream?.Dispose();

                // FileShare.ReadWrite keeps the file readable by external
                // tools (log shippers, ops `cat`) without blocking the
                // writer.
                _currentStream = new FileStream(
                    path,
                    FileMode.Append,
                    FileAccess.Write,
                    FileShare.ReadWrite,
                    bufferSize: 4096,
                    useAsync: true);
                // Updated only after the constructor succeeds. If the open throws, _currentStream
                // still refers to the disposed old stream, and the path check will keep returning
                // it.
                _currentFilePath = path;
                return _currentStream;
            }
        }

        /// <summary>
        /// Sweeps the root directory for files matching the audit log
        /// pattern and deletes those with last-write time older than
        /// <see cref="FileToolResultAuditSinkOptions.RetentionDays"/>.
        /// Per-file failures log at Warning and continue — one
        /// undeletable file shouldn't halt the sweep across the rest.
        /// </summary>
        private void PruneOldFiles()
        {
            try
            {
                // Example: with RetentionDays = 90 at 2024-06-30T12:00Z, the cutoff is
                // 2024-04-01T12:00Z, and only files last written before that instant are deleted.
                var cutoff = DateTimeOffset.UtcNow.AddDays(-_options.RetentionDays);
                // Deleting is done after enumeration finishes so that entries are not removed from
                // the directory while it is being enumerated lazily.
                var toDelete = new List<string>();

                // Use Directory.EnumerateFiles with a search pattern so
                // we don't drag in System.Linq for the simple match.
                foreach (var path in Directory.EnumerateFiles(
                    _options.RootDirectory, "tool-results-*.jsonl", SearchOption.TopDirectoryOnly))
                {
                    // Age comes from the last-write time, not the date in the filename. Appending
                    // to an old day's file therefore extends how long it is kept.
                    var info = new FileInfo(path);
                    // LastWriteTimeUtc not LastWriteTime — pruning is
                    // a wall-clock-driven decision and we want it to
                    // behave the same across server timezones.
                    if (info.LastWriteTimeUtc < cutoff.UtcDateTime)
                    {
                        toDelete.Add(path);
                    }
                }

                foreach (var path in toDelete)
                {
                    try
                    {
                        // If the file no longer exists, File.Delete does not throw. Locked or
                        // read-only files fall through to the warning.
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex,
                            "FileToolResultAuditSink failed to prune {Path}; " +
                            "leaving in place", path);
                    }
                }
            }
            catch (Exception ex)
            {
                // Outer catch — the directory enumeration ITSELF failed
                // (permission, IO error). Log and continue; the sink
                // remains usable for new emits.
                _logger.LogWarning(ex,
                    "FileToolResultAuditSink pruning sweep failed; " +
                    "old files remain");
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Makes repeated Dispose calls harmless. It is not thread-safe against two calls made
            // at the same moment.
            if (_disposed) return;
            _disposed = true;

            // Taken without _writeLock, so an in-flight async write may be running on the stream
            // as it is closed. That write's failure is swallowed by EmitAsync.
            lock (_streamLock)
            {
                try
                {
                    _currentStream?.Flush();
                    _currentStream?.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex,
                        "FileToolResultAuditSink dispose failed to close stream cleanly");
                }
                finally
                {
                    // Cleared even if Flush or Dispose threw, so no later path can hand out the
                    // closed stream.
                    _currentStream = null;
                    _currentFilePath = null;
                }
            }

            // Disposed after the stream is closed. Emits still waiting on the semaphore then fail
            // and are logged.
            _writeLock.Dispose();
        }
    }
}
