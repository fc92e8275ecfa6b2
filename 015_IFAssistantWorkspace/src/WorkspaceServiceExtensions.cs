using System;
using IF.Assistant.Abstractions.FileSystem;
using IF.Assistant.Abstractions.Features;
using IF.Assistant.Abstractions.Roles;
using IF.Assistant.Core.Roles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace IF.Assistant.Workspace;

public static class WorkspaceServiceExtensions
{
    /// <summary>
    ///     Add Workspace as an assistant feature.
    ///     This provides IUnifiedWorkspaceManager and IHatStatePersister services.
    /// </summary>
    public static IServiceCollection AddWorkspace(this IServiceCollection services)
    {
        // Delegates to the options overload with a no-op configure, so defaults apply: no
        // auto-registration and no default alias.
        return services.AddWorkspace(_ => { });
    }

    /// <summary>
    ///     Add Workspace with configuration support.
    ///     Reads from IConfiguration section:
    ///     - "AutoRegister": Array of { Path, Alias } objects to auto-register at startup
    ///     - "DefaultWorkspace": Alias of the workspace to make current at startup
    /// </summary>
    public static IServiceCollection AddWorkspace(this IServiceCollection services, IConfiguration configuration)
    {
        return services.AddWorkspace(options =>
        {
            var autoRegister = configuration.GetSection("AutoRegister");
            // A missing section adds nothing; an entry without "Path" gets an empty path, which
            // the feature later skips.
            if (autoRegister.Exists())
                foreach (var child in autoRegister.GetChildren())
                    options.AutoRegister.Add(new WorkspaceRegistration
                    {
                        Path = child["Path"] ?? "",
                        Alias = child["Alias"]
                    });

            // Read from the same configuration passed in, as a sibling key of "AutoRegister".
            options.DefaultWorkspace = configuration["DefaultWorkspace"];
        });
    }

    /// <summary>
    ///     Add Workspace with explicit options configuration.
    /// </summary>
    public static IServiceCollection AddWorkspace(this IServiceCollection services, Action<WorkspaceOptions> configure)
    {
        var options = new WorkspaceOptions();
        // Configure runs once, immediately at registration time, so later changes to the
        // configuration source are not seen.
        configure(options);

        // Register workspace manager and options
        services.AddSingleton<IUnifiedWorkspaceManager>(_ =>
        {
            var workingDirOptions = new WorkingDirectoryOptions();
            // An empty or null RootPath keeps the default from WorkingDirectoryOptions.
            if (!string.IsNullOrEmpty(options.RootPath))
                workingDirOptions.RootPath = options.RootPath;

            return new UnifiedWorkspaceManager(workingDirOptions);
        });
        services.AddSingleton(options);

        // Register feature for startup initialization
        services.AddSingleton<IAssistantFeature, WorkspaceFeature>();

        // Register hat state persister - uses current workspace's working directory
        services.AddSingleton<IHatStatePersister>(sp =>
        {
            // The cast ties this persister to the concrete UnifiedWorkspaceManager; any other
            // implementation ends in the exception below.
            var manager = sp.GetService<IUnifiedWorkspaceManager>() as UnifiedWorkspaceManager;
            var workingDir = manager?.GetWorkingDirectory();
            // The singleton is built once on first resolve, so it keeps whatever working directory
            // exists at that moment.
            if (workingDir == null)
                throw new InvalidOperationException(
                    "WorkspaceManager must be initialized before resolving IHatStatePersister");

            return new FileHatStatePersister(workingDir, "current-hat.json");
        });

        return services;
    }
}
