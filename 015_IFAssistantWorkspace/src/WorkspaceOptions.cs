using System.Collections.Generic;

namespace IF.Assistant.Workspace;

/// <summary>
///     Configuration options for the Workspace feature.
/// </summary>
public class WorkspaceOptions
{
    /// <summary>
    ///     Root path for workspace operations. If not set, uses working directory root.
    /// </summary>
    public string? RootPath { get; set; }

    /// <summary>
    ///     Workspaces to auto-register at startup.
    /// </summary>
    public List<WorkspaceRegistration> AutoRegister { get; set; } = new();

    /// <summary>
    ///     Workspace alias to set as current on startup (if not already set).
    /// </summary>
    public string? DefaultWorkspace { get; set; }
}

/// <summary>
///     A workspace to register at startup.
/// </summary>
public class WorkspaceRegistration
{
    /// <summary>
    ///     Absolute path to external workspace (or project directory).
    /// </summary>
    public string Path { get; set; } = "";

    /// <summary>
    ///     Optional alias for the workspace.
    /// </summary>
    public string? Alias { get; set; }
}
