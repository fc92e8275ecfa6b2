/*
 * Runs workspace startup: initializes the workspace manager, registers each configured path that
 * exists on disk with read-write consent, initializes the memory manager if registered, then logs
 * the active workspace. Everything is skipped unless the registered manager is a
 * UnifiedWorkspaceManager.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IF.Assistant.Abstractions.FileSystem;
using IF.Assistant.Abstractions.Features;
using IF.Assistant.Core.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace IF.Assistant.Workspace;

// =============================================================================
// Feature Registration
// =============================================================================

/// <summary>
///     Workspace as an assistant feature.
///     Initializes the workspace manager on startup to establish context.
/// </summary>
public class WorkspaceFeature : AssistantFeatureBase
{
    public override string Name => "Workspace";

    public override async Task InitializeAsync(IServiceProvider services)
    {
        // The cast yields null for any other IUnifiedWorkspaceManager implementation.
        var manager = services.GetService<IUnifiedWorkspaceManager>() as UnifiedWorkspaceManager;
        if (manager == null) return;

        // Initialize workspace manager
        await manager.InitializeAsync();

        // Auto-register configured workspaces
        var options = services.GetService<WorkspaceOptions>();
        if (options?.AutoRegister?.Count > 0)
        {
            // Captured once before the loop, so a workspace already current after InitializeAsync
            // takes priority over DefaultWorkspace.
            var hasSavedCurrent = manager.Current != null;
            foreach (var ws in options.AutoRegister)
                if (!string.IsNullOrEmpty(ws.Path) && Directory.Exists(ws.Path))
                {
                    // Only an entry whose alias exactly equals DefaultWorkspace can be default;
                    // entries without an alias never are.
                    var isDefault = !hasSavedCurrent &&
                                    !string.IsNullOrEmpty(ws.Alias) &&
                                    ws.Alias == options.DefaultWorkspace;

                    await manager.RegisterExternalAsync(ws.Path, ws.Alias, PathConsentLevel.ReadWrite, isDefault);
                    Log(
                        $"Registered {ws.Alias ?? Path.GetFileName(ws.Path)}{(isDefault ? " (default)" : "")}");
                }
        }

        // Initialize memory manager if available
        var memoryManager = services.GetService<WorkspaceMemoryManager>();
        if (memoryManager != null) await memoryManager.InitializeAsync();

        // Read after registration so it reflects any change those calls made.
        var current = manager.Current;
        if (current != null) Log($"Active: {current.Name}");
    }
}
