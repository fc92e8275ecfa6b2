/*
 * Exposes an OpenConversation tool that checks for a workspace string and passes it, with the
 * optional initial message and urgency, to the shell directive's OpenConversationAsync. The
 * workspace text goes through unchanged, so this tool does no lookup by id, name or alias itself.
 * The shell's structured outcome is turned into a ToolResult by the shared
 * DirectiveOutcomeFormatter: honored or deferred requests report success, and a refusal reports
 * failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Directives;

namespace IF.AI.Assistant.Core.Tools.Mind;

/// <summary>
/// Mind-side tool that asks the shell to open a NEW conversation on a workspace
/// (named or identified by id/alias). Distinct from <c>SpawnTrain</c>, the headless
/// orchestration verb without a UI side-effect; this tool also surfaces a
/// conversation window to the user.
/// </summary>
public sealed class OpenConversationTool : ToolBase<OpenConversationParameters>
{
    private readonly IShellDirective _directive;

    public OpenConversationTool(IShellDirective directive)
    {
        _directive = directive ?? throw new ArgumentNullException(nameof(directive));
    }

    public override string Name => "OpenConversation";

    /// <summary>
    /// The model reads this text when choosing a tool, so it steers user-visible requests here and
    /// away from SpawnTrain.
    /// </summary>
    public override string Description =>
        "Open a USER-VISIBLE conversation window/tab on the given workspace. This is the " +
        "RIGHT tool when the user says 'open a chat about X', 'start a conversation on Y', " +
        "or asks to switch focus to a different workspace's chat. The shell handles both " +
        "spawning the underlying train AND showing the window — do NOT also call SpawnTrain. " +
        "REQUIRED: 'workspace' parameter must be the workspace the user named (id, name, or " +
        "alias). If the user says 'open a chat about IF.Knowledge', the workspace IS " +
        "'IF.Knowledge' — do NOT pass the CURRENT workspace unless the user explicitly says " +
        "'here' or 'in this workspace'. Use ListTrains first if you need to confirm available " +
        "workspaces. Optional 'initialMessage' is a brief topic note for the new conversation " +
        "(shown as a breadcrumb, not auto-sent as a prompt).";

    public override async Task<ToolResult> ExecuteAsync(
        OpenConversationParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // A null parameter object, or a blank or whitespace-only workspace, fails before the shell
        // is contacted. InitialMessage may be null and is passed along as is.
        if (parameters is null || string.IsNullOrWhiteSpace(parameters.Workspace))
            return ToolResult.Failure("workspace is required.");

        var outcome = await _directive.OpenConversationAsync(
            parameters.Workspace,
            parameters.InitialMessage,
            parameters.Urgency,
            directiveId: null,
            ct: cancellationToken).ConfigureAwait(false);

        // The message names the workspace as the caller typed it, not a resolved id. The formatter
        // appends a deferral note to it, or replaces it with the refusal reason.
        return DirectiveOutcomeFormatter.Format(
            outcome,
            $"Opened conversation on workspace '{parameters.Workspace}'.");
    }
}
