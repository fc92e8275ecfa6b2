using System;
using System.Collections.Generic;
using System.Linq;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Core.Context;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Binds the file tools to a specific workspace at registration time, so that every one of
/// them resolves paths against the same workspace instead of deciding on its own.
///
/// Every other tool in the list is left as given.
/// </summary>
internal static class ScopedFileTools
{
    /// <summary>
    /// Replaces each file tool in <paramref name="tools"/> with one bound to
    /// <paramref name="workspace"/>, leaving every other tool untouched.
    ///
    /// A replacement is made only for a tool that is already present - so a host that
    /// deliberately omits one is not given it back.
    /// </summary>
    public static List<ITool> Bind(
        IEnumerable<ITool> tools,
        IUnifiedWorkspaceManager wsManager,
        UnifiedWorkspace workspace,
        WorkspaceContextOptions contextOptions,
        ILoggerFactory? loggerFactory)
    {
        // One replacement per registered tool name.
        var replacements = new Dictionary<string, ITool>(StringComparer.Ordinal)
        {
            ["Grep"] = new GrepTool(wsManager, loggerFactory?.CreateLogger<GrepTool>(), workspace),
            ["Glob"] = new GlobTool(wsManager, loggerFactory?.CreateLogger<GlobTool>(), workspace),
            ["LS"] = new LsTool(wsManager, loggerFactory?.CreateLogger<LsTool>(), workspace),
            ["Read"] = new ReadTool(wsManager, loggerFactory?.CreateLogger<ReadTool>(), workspace),
            ["Write"] = new WriteTool(wsManager, loggerFactory?.CreateLogger<WriteTool>(), workspace),
            ["Edit"] = new EditTool(wsManager, loggerFactory?.CreateLogger<EditTool>(), workspace),
            // The Workspace tool is bound to the same workspace as the file tools.
            ["Workspace"] = new WorkspaceTool(
                wsManager,
                loggerFactory?.CreateLogger<WorkspaceTool>(),
                contextOptions,
                workspace),
        };

        // Matching uses the tool's Name, ordinal and case-sensitive, and list order is preserved.
        // A tool with an unlisted name is returned as the same instance, and duplicates of one
        // name all receive the same bound instance.
        return tools.Select(tool => replacements.TryGetValue(tool.Name, out var bound) ? bound : tool)
            .ToList();
    }
}
