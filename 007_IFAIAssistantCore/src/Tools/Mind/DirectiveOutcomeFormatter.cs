using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Directives;

namespace IF.AI.Assistant.Core.Tools.Mind
{
    /// <summary>
    /// Shared mapping from DirectiveOutcome -> ToolResult for tools that mirror
    /// a mind method returning one. Keeps the success/deferred/refused phrasing consistent.
    /// </summary>
    internal static class DirectiveOutcomeFormatter
    {
        /// <summary>
        /// Deferred still counts as success, with a note appended; Refused and any unrecognised
        /// kind fail, and a missing reason gets a placeholder.
        /// </summary>
        public static ToolResult Format(DirectiveOutcome outcome, string honoredMessage)
        {
            return outcome.Kind switch
            {
                DirectiveOutcomeKind.Honored => ToolResult.Success(honoredMessage),
                DirectiveOutcomeKind.Deferred => ToolResult.Success(honoredMessage + " (Shell deferred; will signal completion separately.)"),
                DirectiveOutcomeKind.Refused => ToolResult.Failure($"Shell refused: {outcome.Reason ?? "(no reason provided)"}"),
                _ => ToolResult.Failure($"Unknown directive outcome: {outcome.Kind}")
            };
        }
    }
}
