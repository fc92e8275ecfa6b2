namespace IF.AI.Assistant.Core.Agents.Workflow;

/// <summary>
/// Describes the action a human approver wishes to take at an approval point.
/// </summary>
public enum GateApprovalAction
{
    /// <summary>Approve the operation without changes.</summary>
    Approve,
    /// <summary>Reject the operation.</summary>
    Reject,
    /// <summary>Approve but override state values first.</summary>
    ModifyAndApprove
}
