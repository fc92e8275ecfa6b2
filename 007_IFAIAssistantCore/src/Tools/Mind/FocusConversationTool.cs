namespace IF.AI.Assistant.Core.Tools.Mind;

using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Directives;

/// <summary>
/// Tool the assistant calls when the user asks to switch focus to an
/// existing conversation - e.g. "come back to that tax conversation
/// we had", or "where did we get to with the survey?". Issues a
/// focus-conversation directive to the shell via
/// <see cref="IShellDirective"/>.
/// </summary>
public sealed class FocusConversationTool : ToolBase<FocusConversationParameters>
{
    private readonly IShellDirective _directive;

    public FocusConversationTool(IShellDirective directive)
    {
        _directive = directive ?? throw new ArgumentNullException(nameof(directive));
    }

    public override string Name => "FocusConversation";

    public override string Description =>
        "Ask the shell to bring an existing conversation into the user's focus. Use " +
        "when the user asks \"where are we discussing X\" or \"go to that conversation\". " +
        "Pass conversationId from a prior ListTrains call.";

    public override async Task<ToolResult> ExecuteAsync(
        FocusConversationParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // A null parameter set and a blank id both fail before any directive is sent, so the shell
        // never receives an empty conversation id.
        if (parameters is null || string.IsNullOrWhiteSpace(parameters.ConversationId))
        {
            return ToolResult.Failure("conversationId is required.");
        }

        // The tool always asks with no directive id and without replacing; only the caller's
        // urgency is passed through, leaving the shell free to decline.
        var outcome = await _directive.FocusConversationAsync(
            parameters.ConversationId,
            parameters.Urgency,
            directiveId: null,
            shouldReplace: false,
            ct: cancellationToken).ConfigureAwait(false);

        // Success, decline and failure outcomes are all turned into the tool result by the
        // formatter; the success text is used only when the shell focused the conversation.
        return DirectiveOutcomeFormatter.Format(
            outcome,
            honoredMessage: $"Focused conversation '{parameters.ConversationId}'.");
    }
}
