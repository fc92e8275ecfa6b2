/*
 * Declares the services behind skill routing. A prompt is classified against the available skills
 * and routed to a decision. A workflow can be planned from that decision, and an output is scored
 * against its brief.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public interface IIntentClassifier
{
    Task<IntentClassification> ClassifyAsync(
        string prompt,
        IReadOnlyList<ISkill> availableSkills,
        CancellationToken cancellationToken = default);
}

public interface IQualityGate
{
    Task<QualityScore> ScoreAsync(
        string output,
        AgentBrief brief,
        CancellationToken cancellationToken = default);
}

public interface IWorkflowPlanner
{
    Task<WorkflowPlan> PlanAsync(
        SkillRoutingDecision decision,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Delegate form of running a routed decision to get an agent result, usable where an interface is
/// not needed.
/// </summary>
public delegate Task<SkillAgentResult> SkillExecutorFunc(
    SkillRoutingDecision decision,
    CancellationToken cancellationToken = default);

public interface ISkillRouter
{
    Task<SkillRoutingDecision> RouteAsync(
        string prompt,
        SkillRoutingContext? context = null,
        CancellationToken cancellationToken = default);
}
