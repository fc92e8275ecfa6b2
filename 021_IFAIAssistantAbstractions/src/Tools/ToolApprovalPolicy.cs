/*
 * Lists approval policies, where AlwaysAllow is member 0 and so is the default(ToolApprovalPolicy)
 * value.
 */
namespace IF.AI.Assistant.Abstractions.Tools;

public enum ToolApprovalPolicy
{
    AlwaysAllow,

    AlwaysAsk,

    AskOnce,

    AlwaysDeny,
    AutoApprove,
    AutoDeny,
    RequireApproval,
    Blocked,
}
