namespace IF.Assistant.Core.Agents.Workflow;

/// <summary>
/// Represents the decision made when resolving a <see cref="NodeType.Gate"/> node,
/// either via human input or timeout policy.
/// </summary>
public sealed class GateApprovalDecision
{
    /// <summary>The approval action taken.</summary>
    public required GateApprovalAction Action { get; init; }

    /// <summary>
    /// When <see cref="Action"/> is <see cref="GateApprovalAction.ModifyAndApprove"/>,
    /// the state key being modified. Null for other action types.
    /// </summary>
    public string? ModifyKey { get; init; }

    /// <summary>
    /// When <see cref="Action"/> is <see cref="GateApprovalAction.ModifyAndApprove"/>,
    /// the new value for <see cref="ModifyKey"/>. Null for other action types.
    /// </summary>
    public object? ModifyValue { get; init; }

    /// <summary>Convenience factory for an approve-as-is decision.</summary>
    public static GateApprovalDecision Approve() => new() { Action = GateApprovalAction.Approve };

    /// <summary>Convenience factory for an explicit rejection decision.</summary>
    public static GateApprovalDecision Reject() => new() { Action = GateApprovalAction.Reject };

    /// <summary>
    /// Convenience factory for a modify-and-approve decision that overrides a single state key
    /// before continuing execution.
    /// </summary>
    /// <param name="key">The state key to overwrite.</param>
    /// <param name="value">The replacement value to store under <paramref name="key"/>.</param>
    public static GateApprovalDecision ModifyAndApprove(string key, object value) =>
        new() { Action = GateApprovalAction.ModifyAndApprove, ModifyKey = key, ModifyValue = value };
}
