/*
 * Registers the built-in tools as separate ITool singletons, most of them built on the shared
 * IUnifiedWorkspaceManager. It also registers the workspace memory store and manager, fallback
 * user-memory and consent services, and a task tool whose sub-agent support depends on what the
 * container holds. Because the tools use AddSingleton rather than TryAdd, calling AddCoreTools
 * twice registers every tool twice.
 */
namespace IF.AI.Assistant.Core.Features;

using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Core.Memory;
using IF.AI.Assistant.Core.Tools;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

public static class CoreToolsFeatureExtensions
{
    public static IServiceCollection AddCoreTools(this IServiceCollection services)
    {
        services.AddSingleton<ITool, TimeTool>();
        services.AddSingleton<ITool>(sp =>
        {
            var manager = sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>();
            // The context options and the logger use GetService, so they may be null when not
            // registered; only the workspace manager is required and throws if missing.
            var opts = sp.GetService<Context.WorkspaceContextOptions>();
            var logger = sp.GetService<Microsoft.Extensions.Logging.ILogger<WorkspaceTool>>();
            return new WorkspaceTool(manager, logger, opts);
        });
        services.AddSingleton<ITool>(sp => new GlobTool(sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>()));
        services.AddSingleton<ITool>(sp => new GrepTool(sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>()));
        services.AddSingleton<ITool>(sp => new ReadTool(sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>()));
        services.AddSingleton<ITool>(sp => new WriteTool(sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>()));
        services.AddSingleton<ITool>(sp => new EditTool(sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>()));
        services.AddSingleton<ITool>(sp => new LsTool(sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>()));
        services.AddSingleton<ITool>(sp => new FeedbackTool(sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>()));
        // TryAdd keeps a store registered earlier, and the memory manager below is handed
        // whichever store the container resolves.
        services.TryAddSingleton<WorkspaceMemoryStore>();
        services.AddSingleton<WorkspaceMemoryManager>(sp => new WorkspaceMemoryManager(sp.GetRequiredService<IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager>(), sp.GetRequiredService<WorkspaceMemoryStore>()));

        // Fall-through defaults: a host that registers IUserMemory / IConsentBroker
        // before AddCoreTools is called keeps its own registration.
        services.TryAddSingleton<IF.AI.Assistant.Abstractions.Memory.IUserMemory, NullUserMemory>();
        services.TryAddSingleton<IF.AI.Assistant.Abstractions.Consent.IConsentBroker, IF.AI.Assistant.Core.Consent.NullConsentBroker>();

        services.AddSingleton<ITool>(sp =>
        {
            // This is resolved when the tool singleton is first created, so a runner registered
            // after AddCoreTools but before the provider is built is still picked up.
            var subAgentRunner = sp.GetService<Tools.ISubAgentRunner>();
            var logger = sp.GetService<Microsoft.Extensions.Logging.ILogger<Tools.TaskTool>>();

            // With no runner, the parameterless constructor is used and the logger is dropped; the
            // logger is passed only together with a runner.
            if (subAgentRunner is null)
            {
                return new Tools.TaskTool();
            }

            return new Tools.TaskTool(subAgentRunner, logger);
        });

        return services;
    }
}
