namespace IF.Assistant.Core.Agents;

/// <summary>
/// Configuration options for agent orchestration.
/// </summary>
public sealed class AgentOrchestrationOptions
{
    /// <summary>
    /// Maximum concurrent agents running in background.
    /// Prevents runaway agent spawning.
    /// </summary>
    public int MaxConcurrentAgents { get; set; } = 10;

    /// <summary>
    /// How long to retain completed agent results in memory.
    /// </summary>
    public TimeSpan ResultRetentionPeriod { get; set; } = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Output directory for background agent results.
    /// Null for in-memory only.
    /// </summary>
    public string? OutputDirectory { get; set; }

    /// <summary>
    /// Failure policy for parallel agent execution.
    /// </summary>
    public ParallelFailurePolicy DefaultFailurePolicy { get; set; } = ParallelFailurePolicy.ContinueOnError;

    /// <summary>
    /// Tier mappings for default model selection.
    /// Used when ExplicitModel is not specified.
    /// </summary>
    public Dictionary<AgentType, ModelTier> TierMappings { get; set; } = new()
    {
        [AgentType.Plan] = ModelTier.Advanced,
        [AgentType.Execute] = ModelTier.Advanced,
        [AgentType.Research] = ModelTier.Standard,
        [AgentType.Explore] = ModelTier.Fast,
        [AgentType.Custom] = ModelTier.Standard
    };

    /// <summary>
    /// Allowed explicit model IDs, compared case-insensitively.
    /// </summary>
    public HashSet<string> AllowedExplicitModels { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
