using IF.Assistant.Abstractions;

namespace IF.Assistant.Core.Agents;

/// <summary>
/// Filters tools based on permission level to enforce least-privilege access.
/// </summary>
public sealed class ToolPermissionFilter
{
    // Read-only tools: can observe but not modify
    private static readonly HashSet<string> ReadOnlyTools = new(StringComparer.OrdinalIgnoreCase)
    {
        "Glob",
        "Grep",
        "Read",
        "LS",
        "WebSearch",
        "WebFetch",
        "Memory",
        "GetCurrentTime",
        "Workspace",
    };

    // Additional read-write tools: can modify files and state
    private static readonly HashSet<string> ReadWriteTools = new(StringComparer.OrdinalIgnoreCase)
    {
        "Write",
        "Edit",
    };

    // Full access tools: can execute commands, subject to safety checks
    private static readonly HashSet<string> FullAccessTools = new(StringComparer.OrdinalIgnoreCase)
    {
        "Bash",
        "Task",
    };

    /// <summary>
    /// Filters a collection of tools based on the specified permission level.
    /// </summary>
    /// <param name="allTools">All available tools.</param>
    /// <param name="permissions">The permission level to filter for.</param>
    /// <param name="excludeTaskTool">Whether to explicitly exclude the Task tool (prevents nesting).</param>
    /// <returns>Tools allowed by the permission level.</returns>
    public IReadOnlyList<ITool> Filter(
        IEnumerable<ITool> allTools,
        ToolPermissions permissions,
        bool excludeTaskTool = true)
    {
        var tools = allTools.ToList();

        // Full does not consult the name sets at all, so tools absent from every set are allowed
        // only at that level.
        IEnumerable<ITool> filtered = permissions switch
        {
            ToolPermissions.ReadOnly => tools.Where(t => ReadOnlyTools.Contains(t.Name)),
            ToolPermissions.ReadWrite => tools.Where(t => ReadOnlyTools.Contains(t.Name) || ReadWriteTools.Contains(t.Name)),
            ToolPermissions.Full => excludeTaskTool ? tools.Where(t => t.Name != "Task") : tools,
            _ => throw new ArgumentOutOfRangeException(nameof(permissions), permissions, "Unknown permission level"),
        };

        return filtered.ToList();
    }

    /// <summary>
    /// Gets the minimum permission level required for a specific tool.
    /// </summary>
    /// <param name="toolName">Name of the tool.</param>
    /// <returns>The permission level that allows this tool.</returns>
    public ToolPermissions GetMinimumPermissionFor(string toolName)
    {
        // Any name not in the two lower sets, including unknown tools, needs Full.
        if (ReadOnlyTools.Contains(toolName))
            return ToolPermissions.ReadOnly;

        if (ReadWriteTools.Contains(toolName))
            return ToolPermissions.ReadWrite;

        return ToolPermissions.Full;
    }

    /// <summary>
    /// Checks if a tool is allowed under the given permission level.
    /// </summary>
    /// <param name="toolName">Name of the tool.</param>
    /// <param name="permissions">Permission level to check against.</param>
    /// <param name="excludeTaskTool">Whether to explicitly exclude the Task tool.</param>
    /// <returns>True if the tool is allowed.</returns>
    public bool IsAllowed(string toolName, ToolPermissions permissions, bool excludeTaskTool = true)
    {
        // This check comes before the level switch so Task is refused even under Full.
        if (excludeTaskTool && toolName.Equals("Task", StringComparison.OrdinalIgnoreCase))
            return false;

        return permissions switch
        {
            ToolPermissions.ReadOnly => ReadOnlyTools.Contains(toolName),
            ToolPermissions.ReadWrite => ReadOnlyTools.Contains(toolName) || ReadWriteTools.Contains(toolName),
            ToolPermissions.Full => true, // All tools allowed, safety checks in tool itself
            _ => false,
        };
    }
}
