namespace IF.Assistant.Abstractions;

/// <summary>
/// Backend implementation for the assistant.
/// </summary>
public enum Backend
{
    /// <summary>Semantic Kernel (IChatCompletionService)</summary>
    SemanticKernel,

    /// <summary>Microsoft Agent Framework (IChatClient)</summary>
    AgentFramework
}
