namespace IF.Assistant.Core.Agents;

/// <summary>
/// Personality profile that extends base agent_template.md.
/// Enables deep agent specialization beyond AgentType alone.
/// </summary>
public sealed class AgentPersonality
{
    /// <summary>
    /// Override base system prompt completely.
    /// Use for highly specialized agents that don't follow agent_template.md.
    /// </summary>
    public string? SystemPromptOverride { get; init; }

    /// <summary>
    /// Additional behavioral instructions appended to base template.
    /// Preferred over override - allows composition with agent_template.md.
    /// </summary>
    public string? SystemPromptAppend { get; init; }

    /// <summary>
    /// Domain-specific guidance (e.g., "Focus on security vulnerabilities").
    /// High-level behavioral directive for agent focus areas.
    /// </summary>
    public string? BehavioralGuidance { get; init; }

    /// <summary>
    /// Preferred response style for this agent.
    /// </summary>
    public ResponseStyle Style { get; init; }
}
