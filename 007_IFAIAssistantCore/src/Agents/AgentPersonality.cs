namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Personality configuration for agent behavior.
/// Allows customization of how agents respond and behave.
/// </summary>
public sealed class AgentPersonality
{
    /// <summary>
    /// Completely replaces the base system prompt for the agent type.
    /// Use with caution - this overrides all default behavior.
    /// </summary>
    public string? SystemPromptOverride { get; init; }

    /// <summary>
    /// Appends guidance to the base system prompt.
    /// This is the recommended approach for customizing behavior.
    /// </summary>
    public string? SystemPromptAppend { get; init; }

    /// <summary>
    /// Behavioral guidance for the agent (e.g., focus areas, cautious mode, verbosity).
    /// </summary>
    public string? BehavioralGuidance { get; init; }

    /// <summary>
    /// Response style preference (concise, detailed, technical, conversational).
    /// </summary>
    public ResponseStyle Style { get; init; }
}
