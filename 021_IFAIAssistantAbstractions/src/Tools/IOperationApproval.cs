/*
 * Declares approval of a tool invocation request returning an ApprovalOutcome, alongside enums for
 * the decision and the operation risk.
 */
namespace IF.AI.Assistant.Abstractions.Tools;

public interface IOperationApproval
{
    Task<ApprovalOutcome> RequestApprovalAsync(ToolInvocationRequest request, CancellationToken cancellationToken = default);
}

public enum ApprovalDecision
{
    Approve,

    Deny,

    DenyAndStop
}

/// <summary>
/// Members are numbered from 0 in declared order, so ReadOnly through Destructive compare above
/// High, and numeric comparison does not rank both groups as one scale.
/// </summary>
public enum OperationRisk
{
    None,

    Low,

    Medium,

    High,
    ReadOnly,
    Mutating,
    Network,
    Destructive,
}
