using IF.Assistant.Core.Tools;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.Assistant.Core.Agents;

/// <summary>
/// Production implementation of <see cref="ISubAgentRunner"/> that bridges the tool layer
/// with the agent orchestration system. Maps SubAgentOptions to AgentSpec and delegates
/// to IAgentFactory for agent creation and IAgentOrchestrator for background execution.
/// </summary>
public sealed class SubAgentRunner : ISubAgentRunner
{
    private readonly IAgentFactory _factory;
    private readonly IAgentOrchestrator _orchestrator;
    private readonly ILogger<SubAgentRunner> _logger;

    /// <summary>
    /// Creates a new SubAgentRunner with the specified dependencies.
    /// </summary>
    /// <param name="factory">Factory for creating sub-agent instances.</param>
    /// <param name="orchestrator">Orchestrator for background task management.</param>
    /// <param name="logger">Logger for diagnostic output.</param>
    public SubAgentRunner(
        IAgentFactory factory,
        IAgentOrchestrator orchestrator,
        ILogger<SubAgentRunner>? logger = null)
    {
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _orchestrator = orchestrator ?? throw new ArgumentNullException(nameof(orchestrator));
        _logger = logger ?? NullLogger<SubAgentRunner>.Instance;
    }

    /// <inheritdoc />
    public async Task<SubAgentResult> RunAsync(
        string task,
        SubAgentOptions options,
        CancellationToken cancellationToken = default)
    {
        // The spec is built before branching so both foreground and background runs get the same
        // tier, permissions and reduced depth.
        var spec = MapToAgentSpec(task, options);

        _logger.LogDebug(
            "SubAgent: Type={Type}, ModelTier={ModelTier}, Background={Background}",
            options.Type, spec.ModelTier, options.RunInBackground);

        // In background mode no agent is created here; the orchestrator owns creation and the
        // result carries only an ID and Running status.
        if (options.RunInBackground)
        {
            // Background execution - return immediately with agent ID
            var agentId = await _orchestrator.SpawnBackgroundAsync(spec, cancellationToken);
            return new SubAgentResult
            {
                AgentId = agentId,
                Status = SubAgentStatus.Running,
                OutputFile = GetOutputFileHint(agentId)
            };
        }
        else
        {
            // Foreground execution - wait for completion
            var agent = _factory.CreateAgent(spec);
            // Foreground runs block until the agent finishes, times out or is cancelled through
            // the token.
            var result = await agent.RunAsync(cancellationToken: cancellationToken);
            return MapToSubAgentResult(result);
        }
    }

    /// <summary>
    /// Maps SubAgentOptions to AgentSpec for the orchestrator.
    /// </summary>
    private static AgentSpec MapToAgentSpec(string task, SubAgentOptions options)
    {
        // Unknown SubAgentType values fall back to Explore, which gets the fast tier and read-only
        // tools.
        var agentType = MapSubAgentType(options.Type);

        // MaxDepth is clamped at zero, so a caller at depth 0 or 1 produces a sub-agent with depth
        // 0 rather than a negative value.
        return new AgentSpec
        {
            Description = GetShortDescription(task, options.Type),
            Prompt = task,
            Type = agentType,
            ModelTier = GetModelTierForType(agentType),
            RunInBackground = options.RunInBackground,
            Timeout = options.Timeout,
            MaxTurns = options.MaxTurns,
            Permissions = GetPermissionsForType(agentType),
            MaxDepth = Math.Max(0, options.MaxDepth - 1), // Sub-agents get reduced depth
            Personality = new AgentPersonality { Style = ResponseStyle.Concise }
        };
    }

    /// <summary>
    /// Maps SubAgentType (user-facing) to AgentType (internal).
    /// </summary>
    private static AgentType MapSubAgentType(SubAgentType type)
    {
        // GeneralPurpose maps to Custom, which receives the Standard tier and the ReadOnly default
        // below.
        return type switch
        {
            SubAgentType.Explore => AgentType.Explore,
            SubAgentType.Plan => AgentType.Plan,
            SubAgentType.Research => AgentType.Research,
            SubAgentType.GeneralPurpose => AgentType.Custom,
            _ => AgentType.Explore
        };
    }

    /// <summary>
    /// Gets the appropriate model tier for an agent type.
    /// </summary>
    private static ModelTier GetModelTierForType(AgentType type)
    {
        return type switch
        {
            // Fast tier for quick exploration
            AgentType.Explore => ModelTier.Fast,

            // Standard tier for research tasks
            AgentType.Research => ModelTier.Standard,

            // Advanced tier for complex planning and execution
            AgentType.Plan => ModelTier.Advanced,
            AgentType.Execute => ModelTier.Advanced,

            // Standard for custom/general purpose
            _ => ModelTier.Standard
        };
    }

    /// <summary>
    /// Gets the appropriate permissions for an agent type.
    /// </summary>
    private static ToolPermissions GetPermissionsForType(AgentType type)
    {
        // No SubAgentType maps to Execute, so agents created through this runner are read-only;
        // ReadWrite is reachable only from other callers of this mapping.
        return type switch
        {
            // Read-only for exploration and research
            AgentType.Explore => ToolPermissions.ReadOnly,
            AgentType.Plan => ToolPermissions.ReadOnly,
            AgentType.Research => ToolPermissions.ReadOnly,

            // Read-write for execution (but not Task tool)
            AgentType.Execute => ToolPermissions.ReadWrite,

            // Conservative default
            _ => ToolPermissions.ReadOnly
        };
    }

    /// <summary>
    /// Creates a short description from the task for display purposes.
    /// </summary>
    private static string GetShortDescription(string task, SubAgentType type)
    {
        // Take the first 5 words
        var words = task.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Splitting on spaces only, so "a\tb c" counts as two words. Example: "find all usages of
        // Foo in src" becomes "Explore: find all usages of Foo...".
        var shortTask = string.Join(" ", words.Take(5));
        if (words.Length > 5)
        {
            shortTask += "...";
        }

        return $"{type}: {shortTask}";
    }

    /// <summary>
    /// Gets a hint for the output file location.
    /// </summary>
    private static string GetOutputFileHint(string agentId)
    {
        return $"agent-{agentId}.txt";
    }

    /// <summary>
    /// Maps AgentResult to SubAgentResult.
    /// </summary>
    private static SubAgentResult MapToSubAgentResult(AgentResult result)
    {
        // On any status other than Completed the Result holds the error text, or "Agent failed"
        // when none was given; TimedOut is reported as Failed.
        return new SubAgentResult
        {
            AgentId = result.AgentId,
            Result = result.Status == AgentStatus.Completed ? result.Content : (result.Error ?? "Agent failed"),
            Status = MapAgentStatus(result.Status),
            OutputFile = result.OutputFile
        };
    }

    /// <summary>
    /// Maps AgentStatus to SubAgentStatus.
    /// </summary>
    private static SubAgentStatus MapAgentStatus(AgentStatus status)
    {
        // Pending is reported as Running because the caller sees no separate queued state.
        return status switch
        {
            AgentStatus.Pending => SubAgentStatus.Running,
            AgentStatus.Running => SubAgentStatus.Running,
            AgentStatus.Completed => SubAgentStatus.Completed,
            AgentStatus.Failed => SubAgentStatus.Failed,
            AgentStatus.Cancelled => SubAgentStatus.Cancelled,
            AgentStatus.TimedOut => SubAgentStatus.Failed,
            _ => SubAgentStatus.Failed
        };
    }
}
