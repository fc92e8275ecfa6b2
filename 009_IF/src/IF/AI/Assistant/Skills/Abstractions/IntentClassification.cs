/*
 * Result of classifying a prompt: the chosen skill, an optional agent, a confidence value and
 * optional reasoning.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public sealed class IntentClassification
{
    public required string SkillId { get; init; }

    public string? AgentId { get; init; }

    public required double Confidence { get; init; }

    public string? Rationale { get; init; }
}
