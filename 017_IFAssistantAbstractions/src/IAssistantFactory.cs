using IF.Assistant.Abstractions.FileSystem;

namespace IF.Assistant.Abstractions;

/// <summary>
/// Abstraction for creating IAssistant instances per workspace.
/// </summary>
public interface IAssistantFactory
{
    /// <summary>
    /// Creates an assistant bound to the given workspace.
    /// </summary>
    /// <param name="workspace">The workspace this assistant operates within.</param>
    /// <returns>A new assistant instance.</returns>
    IAssistant Create(UnifiedWorkspace workspace);
}
