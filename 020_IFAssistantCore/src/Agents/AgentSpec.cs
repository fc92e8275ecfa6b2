namespace IF.Assistant.Core.Agents;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Specification for spawning a new agent.
/// </summary>
public sealed class AgentSpec
{
    /// <summary>
    /// Short description of what the agent will do.
    /// </summary>
    [Required]
    public required string Description { get; init; }

    /// <summary>
    /// Full prompt/task for the agent.
    /// </summary>
    [Required]
    public required string Prompt { get; init; }

    /// <summary>
    /// Type of agent to spawn.
    /// </summary>
    public AgentType Type { get; init; }

    /// <summary>
    /// Model tier to use. Defaults to Standard.
    /// </summary>
    public ModelTier ModelTier { get; init; } = ModelTier.Standard;

    /// <summary>
    /// Explicit model ID to use (overrides ModelTier when set).
    /// </summary>
    public string? ExplicitModel { get; init; }

    /// <summary>
    /// Whether to run the agent in background (fire-and-forget).
    /// </summary>
    public bool RunInBackground { get; init; }

    /// <summary>
    /// Maximum execution time before timeout.
    /// Default: 2 minutes.
    /// </summary>
    public TimeSpan Timeout { get; init; } = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Maximum tool calls allowed before forcing completion.
    /// Default: 10.
    /// </summary>
    public int MaxTurns { get; init; } = 10;

    /// <summary>
    /// Permission level for tool access.
    /// </summary>
    public ToolPermissions Permissions { get; init; }

    /// <summary>
    /// Maximum recursion depth for spawning sub-agents.
    /// </summary>
    public int MaxDepth { get; init; }

    /// <summary>
    /// Personality profile for this agent.
    /// Null uses defaults from agent_template.md.
    /// </summary>
    public AgentPersonality? Personality { get; init; }

    /// <summary>
    /// Gets default max turns for agent type.
    /// </summary>
    /// <param name="type">Agent type.</param>
    /// <returns>Default turn limit for the agent type.</returns>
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
    /// Gets default timeout for agent type and background mode.
    /// </summary>
    /// <param name="type">Agent type.</param>
    /// <param name="runInBackground">Whether running in background.</param>
    /// <returns>Default timeout duration.</returns>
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
