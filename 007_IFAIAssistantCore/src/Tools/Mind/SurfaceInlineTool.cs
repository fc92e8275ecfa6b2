/*
 * Checks for message text and a train id, forwards both to the shell directive's
 * SurfaceInlineAsync, and maps the shell's outcome to a ToolResult through
 * DirectiveOutcomeFormatter. The tool holds no state besides the injected directive and does not
 * confirm that the train id exists before calling the shell.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Directives;

namespace IF.AI.Assistant.Core.Tools.Mind;

/// <summary>
/// Mind-side tool that asks the shell to surface a message inline within a specific
/// conversation (e.g. annotation on a conversation row, ambient breadcrumb).
/// Delegates to <see cref="IShellDirective"/>.
/// </summary>
public sealed class SurfaceInlineTool : ToolBase<SurfaceInlineParameters>
{
    private readonly IShellDirective _directive;

    public SurfaceInlineTool(IShellDirective directive)
    {
        _directive = directive ?? throw new ArgumentNullException(nameof(directive));
    }

    public override string Name => "SurfaceInline";

    public override string Description =>
        "Surface a message inline within a specific conversation. Use when you want to add " +
        "context to a conversation's UI without an attention-grabbing notification. Pass " +
        "trainId from a prior ListTrains call.";

    public override async Task<ToolResult> ExecuteAsync(
        SurfaceInlineParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // The checks run in the order null, text, trainId. A call missing both text and train id
        // therefore reports only the missing text.
        if (parameters is null)
            return ToolResult.Failure("parameters are required.");

        if (string.IsNullOrWhiteSpace(parameters.Text))
            return ToolResult.Failure("text is required.");

        if (string.IsNullOrWhiteSpace(parameters.TrainId))
            return ToolResult.Failure("trainId is required.");

        var outcome = await _directive.SurfaceInlineAsync(
            parameters.Text,
            parameters.TrainId,
            actions: null,
            ct: cancellationToken).ConfigureAwait(false);

        // On refusal this message is replaced by the shell's reason, and on deferral a note is
        // appended.
        return DirectiveOutcomeFormatter.Format(
            outcome,
            $"Surfaced inline message in train '{parameters.TrainId}'.");
    }
}
