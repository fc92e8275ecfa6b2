namespace IF.Assistant.Core.Context;

/// <summary>
/// Options controlling how workspace details are published into the context stack.
/// </summary>
public sealed class WorkspaceContextOptions
{
    /// <summary>
    /// Whether host paths are redacted before being shown to the LLM.
    /// </summary>
    public bool RedactPaths { get; set; } = true;
}
