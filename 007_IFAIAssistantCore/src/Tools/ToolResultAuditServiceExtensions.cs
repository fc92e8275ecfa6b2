using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Registration helpers for the in-tree tool-result audit sink. Optional, like the sinks
/// they register: nothing here is required, and a host that registers its own
/// <see cref="IToolResultAuditSink"/> ahead of this is left untouched.
/// </summary>
public static class ToolResultAuditServiceExtensions
{
    /// <summary>
    /// Registers the file-backed tool-result audit sink as the
    /// <see cref="IToolResultAuditSink"/>. TryAdd, so an earlier registration of a
    /// different sink wins. Call once at host startup.
    /// </summary>
    /// <param name="services">The service collection to register into.</param>
    /// <param name="rootDirectory">The audit directory. Null or blank falls back to a stable
    /// per-user path under LocalApplicationData.</param>
    /// <param name="retentionDays">How long records are kept.</param>
    /// <returns>The same service collection, for chaining.</returns>
    public static IServiceCollection AddFileToolResultAudit(
        this IServiceCollection services,
        string? rootDirectory = null,
        int retentionDays = 90)
    {
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // Null, empty or whitespace-only values all use the default. On Windows this typically
        // resolves under the user's local AppData folder, as
        // <LocalApplicationData>/IF.AI.Assistant/tool-audit.
        var root = string.IsNullOrWhiteSpace(rootDirectory)
            ? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "IF.AI.Assistant", "tool-audit")
            : rootDirectory!;

        // The directory and retention are captured now, but the sink is built only when first
        // resolved. retentionDays is passed through without any range check here.
        services.TryAddSingleton<IToolResultAuditSink>(sp => new FileToolResultAuditSink(
            new FileToolResultAuditSinkOptions
            {
                RootDirectory = root,
                RetentionDays = retentionDays,
            },
            sp.GetService<Microsoft.Extensions.Logging.ILoggerFactory>()
                ?.CreateLogger<FileToolResultAuditSink>()));

        return services;
    }
}
