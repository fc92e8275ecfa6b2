using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Directives;

namespace IF.AI.Assistant.Core.Tools.Mind;

/// <summary>
/// Mind-side tool that asks the shell to surface a notification (toast, badge,
/// HUD). Delegates to <see cref="IShellDirective"/> and translates the structured
/// outcome into a tool result.
/// </summary>
public sealed class ShowNotificationTool : ToolBase<ShowNotificationParameters>
{
    private readonly IShellDirective _directive;

    public ShowNotificationTool(IShellDirective directive)
    {
        _directive = directive ?? throw new ArgumentNullException(nameof(directive));
    }

    public override string Name => "ShowNotification";

    public override string Description =>
        "Surface a notification to the user (toast, badge, HUD). Use for proactive surfacings " +
        "or when the user should be aware of something out-of-band. Choose urgency carefully — " +
        "Critical interrupts the user.";

    public override async Task<ToolResult> ExecuteAsync(
        ShowNotificationParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // Whitespace-only text is rejected before the shell is asked to show anything.
        if (parameters is null || string.IsNullOrWhiteSpace(parameters.Text))
            return ToolResult.Failure("text is required.");

        // Actions are null, so the notification carries no buttons, and it replaces nothing.
        var outcome = await _directive.ShowNotificationAsync(
            parameters.Text,
            parameters.Urgency,
            directiveId: null,
            shouldReplace: false,
            actions: null,
            ct: cancellationToken).ConfigureAwait(false);

        return DirectiveOutcomeFormatter.Format(
            outcome,
            $"Showed notification (urgency={parameters.Urgency}).");
    }
}
