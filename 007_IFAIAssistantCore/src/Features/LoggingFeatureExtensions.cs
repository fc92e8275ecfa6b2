namespace IF.AI.Assistant.Core.Features;

using System;
using System.IO;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

/// <summary>
/// Extension methods for adding logging support.
/// </summary>
public static class LoggingFeatureExtensions
{
    /// <summary>
    /// Registers a simple file logger that appends log entries to the specified file.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="logFilePath">Path to the log file. Supports ~ for home directory expansion.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddSimpleFileLogging(this IServiceCollection services, string logFilePath)
    {
        // Expand ~ to home directory
        var expandedPath = ExpandHomePath(logFilePath);

        // Insert current date into path: "ifa.log" -> "ifa-2026-04-02.log"
        expandedPath = InsertDateIntoPath(expandedPath);

        // Ensure directory exists
        var directory = Path.GetDirectoryName(expandedPath);
        // Any failure here only prints a warning and skips the logger, so startup continues
        // without file logging.
        try
        {
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Verify file is writable by attempting a test write
            File.AppendAllText(expandedPath, $"--- Log started at {DateTime.Now:yyyy-MM-dd HH:mm:ss} ---{Environment.NewLine}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Warning] Failed to initialize log file at '{expandedPath}': {ex.Message}");
            return services;
        }

        services.AddLogging(builder =>
        {
            builder.AddProvider(new SimpleFileLoggerProvider(expandedPath));
        });

        return services;
    }

    /// <summary>
    /// Expands ~ to the user's home directory.
    /// </summary>
    public static string ExpandHomePath(string path)
    {
        // Only a leading "~" is expanded: "~/logs/ifa.log" becomes "<home>/logs/ifa.log".
        if (path.StartsWith("~"))
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Leading separators are trimmed so Path.Combine does not treat the rest as rooted and
            // drop the home directory.
            return Path.Combine(home, path.Substring(1).TrimStart('/', '\\'));
        }
        return path;
    }

    /// <summary>
    /// Inserts the current UTC date into the log file name.
    /// Example: "ifa.log" -> "ifa-2026-04-03.log"
    /// </summary>
    private static string InsertDateIntoPath(string path)
    {
        // The date is fixed when logging is registered, so a process running past midnight keeps
        // writing to its starting file.
        var directory = Path.GetDirectoryName(path) ?? "";
        var fileNameWithoutExt = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);
        // The file name uses the UTC date, while the header and entry timestamps use local time.
        var datePart = DateTime.UtcNow.ToString("yyyy-MM-dd");
        // "logs/ifa.log" gives "logs/ifa-yyyy-MM-dd.log"; a name with no extension gets the date
        // appended with no extension.
        var newFileName = $"{fileNameWithoutExt}-{datePart}{extension}";
        return string.IsNullOrEmpty(directory) ? newFileName : Path.Combine(directory, newFileName);
    }
}

/// <summary>
/// Simple file log provider that appends entries to a single file.
/// </summary>
public sealed class SimpleFileLoggerProvider : ILoggerProvider
{
    private readonly string _filePath;
    /// <summary>
    /// One lock per provider is shared by all its category loggers, so their appends to the file
    /// never interleave.
    /// </summary>
    private readonly object _lock = new();

    public SimpleFileLoggerProvider(string filePath)
    {
        _filePath = filePath;
    }

    public ILogger CreateLogger(string categoryName)
    {
        return new SimpleFileLogger(_filePath, categoryName, _lock);
    }

    /// <summary>
    /// Nothing to release, because the file is opened and closed on each write.
    /// </summary>
    public void Dispose() { }
}

/// <summary>
/// Simple logger that writes to a single shared file.
/// </summary>
public sealed class SimpleFileLogger : ILogger
{
    private readonly string _filePath;
    private readonly string _category;
    private readonly object _lock;

    public SimpleFileLogger(string filePath, string category, object lockObj)
    {
        _filePath = filePath;
        _category = category;
        _lock = lockObj;
    }

    /// <summary>
    /// Scopes are not supported; scope state is ignored.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel)) return;

        var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        // Keeps the first three letters of the level name, so Information becomes INF and Warning
        // becomes WAR.
        var level = logLevel.ToString().ToUpperInvariant().Substring(0, 3);
        var message = formatter(state, exception);
        var formatted = $"{timestamp} [{level}] {_category}: {message}";

        if (exception != null)
        {
            formatted += $"{Environment.NewLine}{exception}";
        }

        lock (_lock)
        {
            try
            {
                File.AppendAllText(_filePath, formatted + Environment.NewLine);
            }
            catch
            {
                // Silently fail - don't break the app for logging
            }
        }
    }
}
