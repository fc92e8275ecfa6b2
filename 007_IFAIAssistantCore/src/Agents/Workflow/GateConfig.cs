/*
 * Describes an approval gate (its text, a 30-minute default wait and a timeout policy) and the
 * decision a reviewer submits. Factory methods build approve, reject, or
 * approve-with-one-modified-key decisions.
 */
using System;

namespace IF.AI.Assistant.Core.Agents.Workflow;

/// <summary>Configuration for an approval gate.</summary>
public sealed class GateConfig
{
    public required string Description { get; init; }
    public TimeSpan Timeout { get; init; } = TimeSpan.FromMinutes(30);
    /// <summary>
    /// When left unset, this takes the enum's zero value.
    /// </summary>
    public GateTimeoutPolicy TimeoutPolicy { get; init; }
}

/// <summary>Decision submitted by a human reviewer for an approval gate.</summary>
public sealed class GateApprovalDecision
{
    public required GateApprovalAction Action { get; init; }
    /// <summary>
    /// ModifyKey and ModifyValue are set only by ModifyAndApprove and stay null for Approve and
    /// Reject.
    /// </summary>
    public string? ModifyKey { get; init; }
    public object? ModifyValue { get; init; }

    public static GateApprovalDecision Approve() => new() { Action = GateApprovalAction.Approve };
    public static GateApprovalDecision Reject() => new() { Action = GateApprovalAction.Reject };
    public static GateApprovalDecision ModifyAndApprove(string key, object value) => new()
    {
        Action = GateApprovalAction.ModifyAndApprove,
        ModifyKey = key,
        ModifyValue = value,
    };
}
