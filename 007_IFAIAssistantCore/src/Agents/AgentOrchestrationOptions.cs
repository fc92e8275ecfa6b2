using System;
using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>Concurrency cap, per-type model-tier mappings, and result retention for agent orchestration.</summary>
public sealed class AgentOrchestrationOptions
{
    /// <summary>
    /// Defaults to at most ten agents at once; the orchestrator consuming this value is expected to
    /// queue or refuse anything past it.
    /// </summary>
    public int MaxConcurrentAgents { get; set; } = 10;
    public TimeSpan ResultRetentionPeriod { get; set; } = TimeSpan.FromMinutes(30);
    public ParallelFailurePolicy DefaultFailurePolicy { get; set; } = ParallelFailurePolicy.ContinueOnError;
    public string? OutputDirectory { get; set; }

    /// <summary>Maps each <see cref="AgentType"/> to its default model tier.</summary>
    public Dictionary<AgentType, ModelTier> TierMappings { get; set; } = new()
    {
        [AgentType.Plan] = ModelTier.Advanced,
        [AgentType.Execute] = ModelTier.Advanced,
        [AgentType.Research] = ModelTier.Standard,
        [AgentType.Explore] = ModelTier.Fast,
        [AgentType.Custom] = ModelTier.Standard,
    };

    /// <summary>Allow-list of explicit model names a spec may name.</summary>
    public HashSet<string> AllowedExplicitModels { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
