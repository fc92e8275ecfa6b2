/*
 * Registers the workspace services in a dependency injection container. The default and
 * configuration overloads both pass a delegate to the options overload. That overload builds one
 * WorkspaceOptions instance at once, runs the caller's delegate on it, and registers it as a
 * singleton next to the workspace manager, the feature and the hat-state persister. The manager
 * and the persister are built by factories, so RootPath and the working directory are read only
 * when each is first resolved.
 */
using System;
using System.Runtime.CompilerServices;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Features;
using IF.AI.Assistant.Abstractions.Roles;
using IF.AI.Assistant.Core.Memory;
using IF.AI.Assistant.Core.Roles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: InternalsVisibleTo("IF.AI.Assistant")]
[assembly: InternalsVisibleTo("IF.AI.Assistant.Tests")]

namespace IF.AI.Assistant.Workspace;

public static class WorkspaceServiceExtensions
{
    /// <summary>
    /// Add workspace with defaults
    /// </summary>
    public static IServiceCollection AddWorkspace(this IServiceCollection services)
    {
        return services.AddWorkspace(_ => { });
    }

    /// <summary>
    /// Add workspace with IConfiguration
    /// </summary>
    public static IServiceCollection AddWorkspace(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        return services.AddWorkspace(options =>
        {
            // AutoRegister is read as a list of child sections, each with Path and Alias keys; a
            // missing Path becomes an empty string, which the feature skips at start-up.
            var section = configuration.GetSection("AutoRegister");
            if (section.Exists())
            {
                foreach (var item in section.GetChildren())
                {
                    options.AutoRegister.Add(new WorkspaceRegistration
                    {
                        Path = item["Path"] ?? "",
                        Alias = item["Alias"]
                    });
                }
            }
            // Only AutoRegister and DefaultWorkspace are bound here, so RootPath stays null and
            // the manager keeps the RootPath that WorkingDirectoryOptions already has.
            options.DefaultWorkspace = configuration["DefaultWorkspace"];
        });
    }

    /// <summary>
    /// Add workspace with options
    /// </summary>
    public static IServiceCollection AddWorkspace(
        this IServiceCollection services,
        Action<WorkspaceOptions> configure)
    {
        var options = new WorkspaceOptions();
        configure(options);
        services.AddSingleton<IUnifiedWorkspaceManager>(sp =>
        {
            var workingOptions = new WorkingDirectoryOptions();
            if (!string.IsNullOrEmpty(options.RootPath))
            {
                workingOptions.RootPath = options.RootPath;
            }

            return new UnifiedWorkspaceManager(workingOptions);
        });

        services.AddSingleton(options);
        services.AddSingleton<IAssistantFeature, WorkspaceFeature>();

        services.AddSingleton<IHatStatePersister>(sp =>
        {
            var wsManager = sp.GetService<IUnifiedWorkspaceManager>() as UnifiedWorkspaceManager;
            var workingDirectory = wsManager?.GetWorkingDirectory();
            // The persister stores its file in the manager's working directory, so resolving it
            // throws if the manager is not a UnifiedWorkspaceManager or has no working directory.
            if (workingDirectory == null)
            {
                throw new InvalidOperationException(
                    "WorkspaceManager must be initialized before resolving IHatStatePersister");
            }
            return new FileHatStatePersister(workingDirectory, "current-hat.json");
        });

        return services;
    }
}
