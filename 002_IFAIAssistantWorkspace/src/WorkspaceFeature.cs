using System;
using System.IO;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Features;
using IF.AI.Assistant.Core.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Workspace;

/// <summary>
///     Feature for initializing and managing workspace memory and settings
/// </summary>
public class WorkspaceFeature : AssistantFeatureBase
{
    public override string Name => "Workspace";

    public override async Task InitializeAsync(IServiceProvider services)
    {
        var wsManager = services.GetService<IUnifiedWorkspaceManager>() as UnifiedWorkspaceManager;
        // Nothing is initialized when the registered manager is not this concrete type.
        if (wsManager == null) return;

        // The manager is initialized before any external folder is registered with it.
        await wsManager.InitializeAsync();

        var options = services.GetService<WorkspaceOptions>();
        if (options?.AutoRegister?.Count > 0)
        {
            foreach (var ws in options.AutoRegister)
            {
                // Empty paths and folders that do not exist are skipped silently, and an alias that
                // another folder holds is logged, so a bad entry does not stop start-up.
                if (!string.IsNullOrEmpty(ws.Path) && Directory.Exists(ws.Path))
                {
                    try
                    {
                        await wsManager.RegisterExternalAsync(ws.Path, ws.Alias, PathConsentLevel.OneTime);
                        // Without an alias the log uses the last path segment, e.g. "/data/notes" logs
                        // "Registered notes".
                        Log($"Registered {ws.Alias ?? Path.GetFileName(ws.Path)}");
                    }
                    catch (InvalidOperationException ex)
                    {
                        Log(ex.Message);
                    }
                }
            }
        }

        var memoryManager = services.GetService<WorkspaceMemoryManager>();
        // Memory setup is optional and runs only when a memory manager is registered.
        if (memoryManager != null)
        {
            await memoryManager.InitializeAsync();
        }
    }
}
