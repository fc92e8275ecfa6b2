/*
 * Defines the permission levels and the limits attached to a skill.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public enum AgentToolPermissions
{
    ReadOnly,
    ReadWrite,
    Full
}

public sealed class SkillConstraints
{
    /// <summary>
    /// When not set, this is ReadOnly, the enum's zero value.
    /// </summary>
    public AgentToolPermissions Permissions { get; init; }

    public bool RequireArtifactPersistence { get; init; }

    public string? ArtifactOutputDirectory { get; init; }

    /// <summary>
    /// When these are not set, the defaults are one agent level, ten turns per agent and a
    /// two-minute timeout.
    /// </summary>
    public int MaxAgentDepth { get; init; } = 1;

    public int MaxTurnsPerAgent { get; init; } = 10;

    public TimeSpan MaxAgentTimeout { get; init; } = TimeSpan.FromMinutes(2);

    public bool RequiresExplicitAuthorization { get; init; }

    public double? QualityThreshold { get; init; }
}
