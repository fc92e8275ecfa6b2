/*
 * Appends readable exception and error records to a plain-text log file, and can later read back
 * or reset that file. Log and LogError format a record, then append it while holding a
 * per-instance lock, and swallow any failure so callers are not interrupted. The tool and LLM
 * helpers build a context string and extra fields, then pass them to Log, which formats them
 * through FormatLogEntry. A static Instance property gives a replaceable process-wide logger.
 * Dispose only sets a flag that makes later Log and LogError calls return early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Polyfills;

namespace IF.Assistant.Core.Logging
{
    /// <summary>
    /// Default implementation of IExceptionLogger that writes exceptions to a log file.
    /// Useful for debugging, support, and crash analysis.
    /// </summary>
    public sealed class ExceptionLogger : IExceptionLogger
    {
        /// <summary>
        /// Fixed at construction, so a default-path logger keeps writing to the file named for the
        /// day it was created, even after midnight.
        /// </summary>
        private readonly string _logFilePath;
        /// <summary>
        /// The lock belongs to each instance, so two loggers aimed at the same file do not wait for
        /// each other's writes.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Checked only by Log and LogError, so ReadLog, GetRecentEntries and ClearLog still work
        /// after Dispose.
        /// </summary>
        private bool _disposed;
        private static IExceptionLogger _customInstance;

        /// <summary>
        /// Default log directory in user's home.
        /// </summary>
        public static string DefaultLogDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".ifa", "logs"
        );

        /// <summary>
        /// Singleton instance with default log path.
        /// </summary>
        public static ExceptionLogger DefaultInstance { get; } = new ExceptionLogger();

        /// <summary>
        /// Gets or sets the global instance. Setting to null reverts to DefaultInstance.
        /// </summary>
        public static IExceptionLogger Instance
        {
            // When no custom logger is set, or it has been set back to null, the shared
            // DefaultInstance is returned.
            get => _customInstance ?? DefaultInstance;
            set => _customInstance = value;
        }

        /// <summary>
        /// Gets the path to the current log file.
        /// </summary>
        public string LogFilePath => _logFilePath;

        /// <summary>
        /// Creates a new ExceptionLogger with the default log path.
        /// </summary>
        public ExceptionLogger() : this(null)
        {
        }

        /// <summary>
        /// Creates a new ExceptionLogger that writes to the specified log file.
        /// </summary>
        /// <param name="logFilePath">Path to the log file. If null, uses DefaultLogDirectory.</param>
        public ExceptionLogger(string logFilePath)
        {
            // An empty string is handled the same way as null.
            if (string.IsNullOrEmpty(logFilePath))
            {
                var directory = DefaultLogDirectory;
                Directory.CreateDirectory(directory);
                // The local date at construction names the file, giving one file per day a logger
                // is created, such as exceptions-yyyy-MM-dd.log.
                _logFilePath = Path.Combine(directory, $"exceptions-{DateTime.Now:yyyy-MM-dd}.log");
            }
            else
            {
                _logFilePath = logFilePath;
                // A bare file name has no directory part, so nothing is created and the file
                // resolves against the current working directory.
                var dir = Path.GetDirectoryName(logFilePath);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
        }

        /// <inheritdoc />
        public void Log(System.Exception exception, string context = null, IDictionary<string, object> additionalInfo = null)
        {
            if (_disposed) return;

            try
            {
                // Formatting happens outside the lock so the lock covers only the file append; a
                // null exception fails inside FormatLogEntry and is swallowed by the catch below.
                var logEntry = FormatLogEntry(exception, context, additionalInfo);
                lock (_lock)
                {
                    // AppendAllText creates the file if it is missing.
                    File.AppendAllText(_logFilePath, logEntry);
                }
            }
            catch
            {
                // Last resort - silently ignore logging failures
            }
        }

        /// <inheritdoc />
        public void LogToolException(string toolName, object parameters, System.Exception exception)
        {
            var context = $"Tool execution failed: {toolName}";
            var additionalInfo = new Dictionary<string, object>
            {
                ["ToolName"] = toolName,
                ["Parameters"] = FormatParameters(parameters)
            };
            Log(exception, context, additionalInfo);
        }

        /// <inheritdoc />
        public void LogLLMException(string prompt, System.Exception exception)
        {
            var context = "LLM processing failed";
            var additionalInfo = new Dictionary<string, object>
            {
                ["PromptLength"] = prompt?.Length ?? 0,
                ["PromptPreview"] = prompt?.Length > 200 ? prompt.Substring(0, 200) + "..." : prompt
            };
            Log(exception, context, additionalInfo);
        }

        /// <inheritdoc />
        public void LogError(string message, string context = null)
        {
            if (_disposed) return;

            try
            {
                var logEntry = new StringBuilder();
                logEntry.AppendLine("═══════════════════════════════════════════════════════════════════════");
                logEntry.AppendLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] ERROR");

                if (!string.IsNullOrEmpty(context))
                {
                    logEntry.AppendLine($"Context: {context}");
                }

                logEntry.AppendLine($"Message: {message}");
                logEntry.AppendLine();

                lock (_lock)
                {
                    File.AppendAllText(_logFilePath, logEntry.ToString());
                }
            }
            catch
            {
                // Last resort
            }
        }

        /// <summary>
        /// Record layout: separator, timestamp, type, message, optional context, extra fields,
        /// stack trace, then up to five inner exceptions, and a closing blank line.
        /// </summary>
        private static string FormatLogEntry(System.Exception exception, string context, IDictionary<string, object> additionalInfo)
        {
            var entry = new StringBuilder();
            entry.AppendLine("═══════════════════════════════════════════════════════════════════════");
            entry.AppendLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] EXCEPTION");
            entry.AppendLine($"Type: {exception.GetType().FullName}");
            entry.AppendLine($"Message: {exception.Message}");

            if (!string.IsNullOrEmpty(context))
            {
                entry.AppendLine($"Context: {context}");
            }

            if (additionalInfo != null && additionalInfo.Count > 0)
            {
                entry.AppendLine("Additional Info:");
                foreach (var kvp in additionalInfo)
                {
                    // Values are turned into text by string interpolation, so a null value prints
                    // nothing after the colon.
                    entry.AppendLine($"  {kvp.Key}: {kvp.Value}");
                }
            }

            entry.AppendLine("Stack Trace:");
            entry.AppendLine(exception.StackTrace ?? "  (no stack trace)");

            // Also log inner exceptions
            var inner = exception.InnerException;
            var innerCount = 1;
            // Counting from 1 with a limit of 5 writes at most five levels of the InnerException
            // chain; deeper levels are dropped.
            while (inner != null && innerCount <= 5) // Limit inner exception depth
            {
                entry.AppendLine();
                entry.AppendLine($"Inner Exception ({innerCount}):");
                entry.AppendLine($"  Type: {inner.GetType().FullName}");
                entry.AppendLine($"  Message: {inner.Message}");
                entry.AppendLine($"  Stack Trace:");
                // Only the first line of a multi-line stack trace gets the two-space indent.
                entry.AppendLine($"  {inner.StackTrace ?? "(no stack trace)"}");

                inner = inner.InnerException;
                innerCount++;
            }

            entry.AppendLine();
            return entry.ToString();
        }

        private static string FormatParameters(object parameters)
        {
            // A null here puts a null Parameters entry in the dictionary, which prints as an empty
            // value.
            if (parameters == null) return null;

            try
            {
                // A graph nested deeper than three levels makes serialization throw, which falls
                // through to the ToString fallback below.
                return JsonSerializer.Serialize(parameters, new JsonSerializerOptions
                {
                    WriteIndented = false,
                    MaxDepth = 3
                });
            }
            catch
            {
                return parameters.ToString();
            }
        }

        /// <summary>
        /// Reads the entire contents of the log file.
        /// </summary>
        public string ReadLog()
        {
            try
            {
                if (File.Exists(_logFilePath))
                {
                    return File.ReadAllText(_logFilePath);
                }
            }
            catch
            {
                // Ignore read failures
            }
            return null;
        }

        /// <summary>
        /// Gets the most recent log entries (last N lines).
        /// </summary>
        public IReadOnlyList<string> GetRecentEntries(int lineCount = 100)
        {
            try
            {
                if (File.Exists(_logFilePath))
                {
                    var lines = File.ReadAllLines(_logFilePath);
                    // The whole file is read into memory first. A lineCount larger than the file
                    // returns every line, and zero or a negative count returns an empty list.
                    return lines.TakeLast(lineCount).ToList();
                }
            }
            catch
            {
                // Ignore read failures
            }
            // A missing file or a read error gives an empty list here, whereas ReadLog returns
            // null in the same cases.
            return Array.Empty<string>();
        }

        /// <summary>
        /// Clears the log file.
        /// </summary>
        public void ClearLog()
        {
            try
            {
                lock (_lock)
                {
                    // A missing file is not created. An existing one is overwritten with a single
                    // "cleared" header rather than emptied.
                    if (File.Exists(_logFilePath))
                    {
                        File.WriteAllText(_logFilePath, $"Log cleared at {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n\n");
                    }
                }
            }
            catch
            {
                // Ignore clear failures
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // No file handle is held between calls, so setting the flag is all the cleanup there
            // is.
            _disposed = true;
        }
    }
}
