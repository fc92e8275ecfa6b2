/*
 * Holds the workspace settings; AutoRegister lists folders, each with an optional alias, that the
 * workspace feature registers at start-up.
 */
using System.Collections.Generic;

namespace IF.AI.Assistant.Workspace;

public class WorkspaceOptions
{
    public string? RootPath { get; set; }
    public string? DefaultWorkspace { get; set; }
    public List<WorkspaceRegistration> AutoRegister { get; set; } = new();
}

public class WorkspaceRegistration
{
    public string Path { get; set; } = "";
    public string? Alias { get; set; }
}
