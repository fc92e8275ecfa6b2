namespace IF.Assistant.Core.Agents;

using IF.Assistant.Abstractions;

/// <summary>
/// Options for creating agent infrastructure (tools, backend, ladder).
/// </summary>
public sealed class AgentFactoryOptions
{
    /// <summary>
    /// An explicitly set list takes priority over LazyTools; setting null falls back to the lazy
    /// resolver.
    /// </summary>
    private IReadOnlyList<ITool>? _availableTools;

    /// <summary>
    /// Tools available to agents. Required for tool execution.
    /// </summary>
    public IReadOnlyList<ITool> AvailableTools
    {
        // LazyTools.Value is first forced on the first get with no explicit list, not when
        // LazyTools is assigned, which is what lets a circular tool dependency resolve. With
        // neither set, an empty list is returned.
        get => _availableTools ?? LazyTools?.Value ?? Array.Empty<ITool>();
        set => _availableTools = value;
    }

    /// <summary>
    /// Lazy tool resolver for breaking circular dependency.
    /// Use when tools depend on infrastructure that agents also need.
    /// </summary>
    public Lazy<IReadOnlyList<ITool>>? LazyTools { get; set; }

    /// <summary>
    /// Backend for Fast tier agents.
    /// </summary>
    public IAssistantBackend? FastBackend { get; set; }

    /// <summary>
    /// Backend for Standard tier agents.
    /// </summary>
    public IAssistantBackend? StandardBackend { get; set; }

    /// <summary>
    /// Backend for Advanced tier agents.
    /// </summary>
    public IAssistantBackend? AdvancedBackend { get; set; }

    /// <summary>
    /// Default backend used when tier-specific backend is not set.
    /// </summary>
    public IAssistantBackend? DefaultBackend { get; set; }

    /// <summary>
    /// Custom model ladder.
    /// </summary>
    public IModelLadder? ModelLadder { get; set; }
}
