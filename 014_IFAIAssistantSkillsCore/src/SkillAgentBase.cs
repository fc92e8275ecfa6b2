using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Skills.Abstractions;

namespace IF.AI.Assistant.Skills.Core;

/// <summary>
/// A skill agent runs its brief as one agent of the <see cref="IAgentFactory"/>, with its role
/// appended to the system prompt and its permissions on the tools. Its Id is "{skillId}-{key}".
/// </summary>
public abstract class SkillAgentBase(
    IAgentFactory agentFactory,
    string skillId,
    string key,
    string name,
    string description,
    string role,
    AgentToolPermissions permissions = AgentToolPermissions.ReadOnly) : ISkillAgent
{
    public string Id => $"{skillId}-{key}";

    public string SkillId => skillId;

    public string Name => name;

    public string Description => description;

    public AgentToolPermissions RequiredPermissions => permissions;

    /// <summary>An agent that may change files needs the user's consent.</summary>
    public bool RequiresAuthorization => permissions != AgentToolPermissions.ReadOnly;

    public async Task<SkillAgentResult> ExecuteAsync(AgentBrief brief, CancellationToken cancellationToken = default)
    {
        var agent = agentFactory.CreateAgent(new AgentSpec
        {
            Description = Name,
            Prompt = BuildPrompt(brief),
            Type = AgentType.Custom,
            Personality = new AgentPersonality { SystemPromptAppend = role },
            // Both enums list ReadOnly, ReadWrite, Full in the same order.
            Permissions = (ToolPermissions)permissions,
        });
        var result = await agent.RunAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        var metrics = new AgentExecutionMetrics
        {
            Duration = TimeSpan.FromMilliseconds(result.ExecutionTimeMs),
            ToolInvocationCount = result.ToolInvocations.Count,
        };
        return result.Status == AgentStatus.Completed
            ? new SkillAgentResult { IsSuccess = true, Output = result.Content, ArtifactPath = result.OutputFile, Metrics = metrics }
            : new SkillAgentResult { IsSuccess = false, Error = result.Error ?? $"Agent {Id} ended {result.Status}.", Metrics = metrics };
    }

    private static string BuildPrompt(AgentBrief brief) => string.Join("\n\n", new[]
    {
        brief.Task,
        brief.Context is null ? null : $"Context:\n{brief.Context}",
        brief.OutputFormat is null ? null : $"Output format:\n{brief.OutputFormat}",
        brief.QualityCriteria is null ? null : $"Quality criteria:\n{brief.QualityCriteria}",
        brief.PriorOutputs is not { Count: > 0 } prior ? null
            : "Earlier agents:\n" + string.Join("\n", prior.Select(p => $"- {p.AgentId}: {p.Summary}" + (p.ArtifactPath is null ? "" : $" ({p.ArtifactPath})"))),
    }.Where(s => s is not null));
}
