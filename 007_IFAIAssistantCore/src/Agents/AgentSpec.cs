namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Specification for spawning an agent.
/// </summary>
public sealed class AgentSpec
{
    /// <summary>
    /// Short task description (3-5 words) for tracking.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// The task prompt for the agent.
    /// </summary>
    public required string Prompt { get; init; }

    /// <summary>
    /// Agent type determining base capabilities and model tier.
    /// </summary>
    public AgentType Type { get; init; }

    /// <summary>
    /// Optional personality configuration for agent behavior.
    /// </summary>
    public AgentPersonality? Personality { get; init; }

    /// <summary>
    /// Model tier for cost/capability optimization.
    /// </summary>
    public ModelTier ModelTier { get; init; } = ModelTier.Standard;

    /// <summary>
    /// Explicit model name, bypassing tier mapping. For edge cases.
    /// </summary>
    public string? ExplicitModel { get; init; }

    /// <summary>
    /// Whether to run the agent in the background.
    /// Background agents write results to a file instead of blocking.
    /// </summary>
    public bool RunInBackground { get; init; }

    /// <summary>
    /// Maximum execution time before timeout.
    /// </summary>
    public TimeSpan Timeout { get; init; } = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Maximum number of backend round trips allowed.
    /// </summary>
    public int MaxTurns { get; init; } = 10;

    /// <summary>
    /// Tool access permissions.
    /// </summary>
    public ToolPermissions Permissions { get; init; }

    /// <summary>
    /// Maximum depth for nested agent spawning (prevents infinite recursion).
    /// </summary>
    public int MaxDepth { get; init; }

    /// <summary>
    /// Gets the default max turns for an agent type.
    /// </summary>
    public static int GetDefaultMaxTurns(AgentType type) => type switch
    {
        AgentType.Explore => 5,
        AgentType.Plan => 10,
        AgentType.Research => 8,
        AgentType.Execute => 15,
        AgentType.Custom => 10,
        _ => 10
    };

    /// <summary>
    /// Gets the default timeout for an agent type.
    /// </summary>
    public static TimeSpan GetDefaultTimeout(AgentType type, bool runInBackground) => type switch
    {
        AgentType.Explore => TimeSpan.FromMinutes(runInBackground ? 3 : 1),
        AgentType.Plan => TimeSpan.FromMinutes(runInBackground ? 5 : 2),
        AgentType.Research => TimeSpan.FromMinutes(runInBackground ? 5 : 2),
        AgentType.Execute => TimeSpan.FromMinutes(runInBackground ? 10 : 5),
        AgentType.Custom => TimeSpan.FromMinutes(runInBackground ? 5 : 2),
        _ => TimeSpan.FromMinutes(runInBackground ? 5 : 2)
    };
}
