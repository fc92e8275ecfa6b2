/*
 * Describes a skill: its identity and version, the keywords that activate it, the agent
 * descriptors it offers and its constraints.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public interface ISkill
{
    string Id { get; }

    string Name { get; }

    string Description { get; }

    string Version { get; }

    IReadOnlyList<string> ActivationKeywords { get; }

    IReadOnlyList<ISkillAgentDescriptor> Agents { get; }

    SkillConstraints Constraints { get; }
}
