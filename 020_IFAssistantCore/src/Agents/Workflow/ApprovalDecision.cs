using System;
using System.Threading;
using System.Threading.Tasks;

namespace IF.Assistant.Core.Agents.Workflow;

/// <summary>
/// Describes the action a human approver wishes to take at an approval point.
/// </summary>
public enum ApprovalAction
{
    /// <summary>Approve the operation without changes.</summary>
    Approve,
    /// <summary>Reject the operation.</summary>
    Reject,
    /// <summary>Approve but override state values first.</summary>
    ModifyAndApprove
}

/// <summary>
/// The decision returned by an <see cref="IApprovalHandler"/> when approval is requested.
/// Encapsulates what the approver decided and any state modifications to apply.
/// </summary>
public sealed class ApprovalDecision
{
    /// <summary>
    /// What the approver wants to do.
    /// </summary>
    public required ApprovalAction Action { get; init; }

    /// <summary>
    /// When <see cref="Action"/> is <see cref="ApprovalAction.ModifyAndApprove"/>, this key
    /// identifies which state entry to override before execution continues.
    /// </summary>
    public string? ModifyKey { get; init; }

    /// <summary>
    /// The replacement value for <see cref="ModifyKey"/> when modifying state.
    /// </summary>
    public object? ModifyValue { get; init; }

    // ------------------------------------------------------------------
    // Factory methods
    // ------------------------------------------------------------------

    /// <summary>Creates an approve decision with no state modifications.</summary>
    public static ApprovalDecision Approve() => new() { Action = ApprovalAction.Approve };

    /// <summary>Creates a reject decision.</summary>
    public static ApprovalDecision Reject() => new() { Action = ApprovalAction.Reject };

    /// <summary>
    /// Creates a modify-and-approve decision that overrides a single state entry before continuing.
    /// </summary>
    public static ApprovalDecision ModifyAndApprove(string key, object value) =>
        new() { Action = ApprovalAction.ModifyAndApprove, ModifyKey = key, ModifyValue = value };
}

/// <summary>
/// Built-in no-op approval handler that always approves without any state modifications.
/// Useful as a default when interactive approval is not required (e.g. background pipeline runs).
/// </summary>
public sealed class AutoApproveHandler : IApprovalHandler
{
    /// <summary>
    /// Shared singleton — safe because the handler is stateless.
    /// </summary>
    public static readonly AutoApproveHandler Instance = new();

    /// <inheritdoc />
    public Task<ApprovalDecision> RequestApprovalAsync(
        string nodeId,
        string description,
        WorkflowState currentState,
        CancellationToken cancellationToken = default)
    {
        // Returns an already-completed task, so callers never wait here. The node id, description,
        // state and cancellation token are all ignored: even a token that is already cancelled
        // still yields an approval rather than a cancelled task. Each call builds a new decision
        // with Action set to Approve and both ModifyKey and ModifyValue left null, so no state
        // entry is ever overridden through this handler and the shared instance carries nothing
        // from one call to the next.
        return Task.FromResult(ApprovalDecision.Approve());
    }
}
