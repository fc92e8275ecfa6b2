using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Core.Context;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Polyfills;
using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Configuration options for the agent factory.
/// </summary>
public sealed class AgentFactoryOptions
{
    private IReadOnlyList<ITool>? _availableTools;

    /// <summary>
    /// Gets or sets the available tools for agents.
    /// Can be set to null to defer tool resolution (for circular dependency scenarios).
    /// </summary>
    public IReadOnlyList<ITool> AvailableTools
    {
        // An explicit value takes precedence. Otherwise the lazy factory runs on first access and
        // its value is cached, and if neither is set the list is empty.
        get => _availableTools ?? LazyTools?.Value ?? Array.Empty<ITool>();
        set => _availableTools = value;
    }

    /// <summary>
    /// Gets or sets a lazy tool resolution function.
    /// Used when tools aren't available at DI registration time.
    /// </summary>
    public Lazy<IReadOnlyList<ITool>>? LazyTools { get; set; }

    /// <summary>
    /// Gets or sets the fast model backend (quick tasks).
    /// </summary>
    public IAssistantBackend? FastBackend { get; set; }

    /// <summary>
    /// Gets or sets the standard model backend (general tasks).
    /// </summary>
    public IAssistantBackend? StandardBackend { get; set; }

    /// <summary>
    /// Gets or sets the advanced model backend (complex tasks).
    /// </summary>
    public IAssistantBackend? AdvancedBackend { get; set; }

    /// <summary>
    /// Gets or sets the default backend used when tier-specific backend is not available.
    /// </summary>
    public IAssistantBackend? DefaultBackend { get; set; }

    /// <summary>
    /// Optional escalation ladder for retries (cheapest-first).
    /// </summary>
    public IModelLadder? ModelLadder { get; set; }

    /// <summary>
    /// The workspace manager agents create a per-call context from. Optional.
    /// </summary>
    internal IUnifiedWorkspaceManager? WorkspaceManager { get; set; }

    /// <summary>
    /// The chat-engine workspace context options (system prompt mode etc.). Optional.
    /// </summary>
    internal WorkspaceContextOptions? WorkspaceContextOptions { get; set; }

    /// <summary>
    /// LoggerFactory agents create their own logger from.
    /// </summary>
    internal ILoggerFactory? LoggerFactory { get; set; }
}
