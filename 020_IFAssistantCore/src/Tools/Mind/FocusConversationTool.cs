using System;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Directives;

namespace IF.Assistant.Core.Tools.Mind;

/// <summary>
/// Mind-side tool that asks the shell to bring an existing conversation into the
/// user's focus (e.g. "show me that conversation about X"). Delegates to
/// <see cref="IShellDirective"/>; refusal surfaces as a tool failure so the LLM
/// can retry or fail up.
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
        "Bring an existing conversation to the user's focus in the UI. Use when the user " +
        "asks \"where are we discussing X\" or \"go to that conversation\". Pass " +
        "conversationId from a prior ListTrains call.";

    public override async Task<ToolResult> ExecuteAsync(
        FocusConversationParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // The id is passed through unchecked; only the shell's outcome tells whether the
        // conversation exists.
        if (parameters is null || string.IsNullOrWhiteSpace(parameters.ConversationId))
            return ToolResult.Failure("conversationId is required.");

        // The call passes no source context and echo off; the urgency defaults to Routine when the
        // model omits it.
        var outcome = await _directive.FocusConversationAsync(
            parameters.ConversationId,
            parameters.Urgency,
            sourceContext: null,
            echo: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        return DirectiveOutcomeFormatter.Format(
            outcome,
            $"Focused conversation '{parameters.ConversationId}'.");
    }
}
