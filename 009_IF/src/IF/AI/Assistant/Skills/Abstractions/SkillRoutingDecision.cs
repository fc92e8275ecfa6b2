/*
 * A routing decision names the skill, an optional agent and the brief, and can ask for a workflow
 * over several agent ids. A plan then lists ordered steps, each with its own agent, brief and the
 * ids it depends on.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public sealed class SkillRoutingDecision
{
    public required string SkillId { get; init; }

    public string? AgentId { get; init; }

    public required AgentBrief Brief { get; init; }

    public double Confidence { get; init; }

    public bool RequiresWorkflow { get; init; }

    public IReadOnlyList<string>? WorkflowAgentIds { get; init; }
}

public sealed class WorkflowPlan
{
    public required string WorkflowId { get; init; }

    public required IReadOnlyList<WorkflowStep> Steps { get; init; }
}

public sealed class WorkflowStep
{
    public required int Order { get; init; }

    public required string AgentId { get; init; }

    public required AgentBrief Brief { get; init; }

    public IReadOnlyList<string>? DependsOn { get; init; }
}
