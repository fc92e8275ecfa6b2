/*
 * Separates what an agent is from running it: the descriptor gives its id, owning skill and
 * permission needs, and ISkillAgent adds an async run over a brief.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public interface ISkillAgentDescriptor
{
    string Id { get; }

    string SkillId { get; }

    string Name { get; }

    string Description { get; }

    AgentToolPermissions RequiredPermissions { get; }

    bool RequiresAuthorization { get; }
}

public interface ISkillAgent : ISkillAgentDescriptor
{
    Task<SkillAgentResult> ExecuteAsync(
        AgentBrief brief,
        CancellationToken cancellationToken = default);
}
