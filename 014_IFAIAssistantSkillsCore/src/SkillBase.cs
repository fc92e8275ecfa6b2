using IF.AI.Assistant.Skills.Abstractions;

namespace IF.AI.Assistant.Skills.Core;

/// <summary>
/// A skill: its identity, activation keywords and agents. Constraints allow the widest permission
/// any of its agents needs.
/// </summary>
public abstract class SkillBase(
    string id,
    string name,
    string description,
    IReadOnlyList<string> activationKeywords,
    IReadOnlyList<ISkillAgent> agents) : ISkill
{
    public string Id => id;

    public string Name => name;

    public string Description => description;

    public string Version => "1.0.0";

    public IReadOnlyList<string> ActivationKeywords => activationKeywords;

    public IReadOnlyList<ISkillAgentDescriptor> Agents => agents;

    public SkillConstraints Constraints { get; } = new()
    {
        Permissions = agents.Count == 0 ? AgentToolPermissions.ReadOnly : agents.Max(a => a.RequiredPermissions),
    };
}
