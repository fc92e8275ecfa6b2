using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Directives;

namespace IF.Assistant.Core.Tools.Mind;

/// <summary>
/// Maps a <see cref="DirectiveOutcome"/> to a <see cref="ToolResult"/>. The
/// directive-emitting tools (<see cref="FocusConversationTool"/>,
/// <see cref="ShowNotificationTool"/>, <see cref="OpenConversationTool"/>,
/// <see cref="SurfaceInlineTool"/>) share this mapping so the LLM-facing
/// success/failure surface is consistent.
///
/// Honored:        honoredMessage (caller-supplied, carries tool-specific detail)
/// DeferredAccept: success + "Shell deferred; will signal completion separately."
/// Refused:        failure + "Shell refused: {reason}"
/// </summary>
internal static class DirectiveOutcomeFormatter
{
    /// <summary>
    /// DeferredAccept still counts as success but keeps the caller's message with a deferral note;
    /// a Refused outcome with a null reason still yields readable text.
    /// </summary>
    public static ToolResult Format(DirectiveOutcome outcome, string honoredMessage) => outcome.Kind switch
    {
        DirectiveOutcomeKind.Honored =>
            ToolResult.Success(honoredMessage),
        DirectiveOutcomeKind.DeferredAccept =>
            ToolResult.Success(honoredMessage + " (Shell deferred; will signal completion separately.)"),
        DirectiveOutcomeKind.Refused =>
            ToolResult.Failure("Shell refused: " + (outcome.Reason ?? "(no reason provided)")),
        _ => ToolResult.Failure($"Unknown directive outcome: {outcome.Kind}"),
    };
}
