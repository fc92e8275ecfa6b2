/*
 * Handles assistant shell directives for a terminal. Every conversation-switching request (focus,
 * open, close) is refused with one shared reason, and notifications and inline text are printed
 * straight to standard output. Each method returns an already completed ValueTask, so callers
 * never wait on I/O here. Both writing methods print the text, then any action labels on an
 * indented line joined by " | ". Any exception from those writes becomes a Refused outcome
 * carrying the exception message, instead of propagating. The optional logger is the only state
 * and is used only on those failure paths.
 */
using IF.AI.Assistant.Abstractions.Directives;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Client.Console;

/// <summary>
/// Console shell's <see cref="IShellDirective"/> implementation.
/// </summary>
/// <remarks>
/// <para>
/// Console is single-train by design — there's only one terminal to
/// type into. Multi-train directives (<see cref="OpenConversationAsync"/>
/// and <see cref="CloseConversationAsync"/>) are refused with
/// <see cref="DirectiveOutcome.Refused"/>.
/// </para>
/// <para>
/// Notifications + inline-surface writes go to the terminal with
/// urgency-shaped prefixes so the user can visually distinguish
/// advisory vs attention vs urgent messages from the assistant's
/// own prose.
/// </para>
/// </remarks>
public sealed class ConsoleShellDirective : IShellDirective
{
    /// <summary>
    /// Shared by the focus, open and close directives, so all three refusals carry identical text.
    /// </summary>
    private const string SingleTrainReason =
        "Console shell hosts a single conversation. Multi-conversation "
        + "directives are not supported in this client.";

    /// <summary>
    /// Null when constructed without a logger; failures are then still refused but nothing is
    /// logged.
    /// </summary>
    private readonly ILogger<ConsoleShellDirective>? _logger;

    /// <summary>
    /// Initializes <see cref="ConsoleShellDirective"/>.
    /// </summary>
    /// <param name="logger">Logger for best-effort warnings.</param>
    public ConsoleShellDirective(ILogger<ConsoleShellDirective>? logger = null)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public ValueTask<DirectiveOutcome> FocusConversationAsync(
        string conversationId,
        DirectiveUrgency urgency = DirectiveUrgency.Normal,
        string? directiveId = null,
        bool shouldReplace = false,
        CancellationToken ct = default)
        => new(DirectiveOutcome.Refused(SingleTrainReason));

    /// <inheritdoc />
    public ValueTask<DirectiveOutcome> OpenConversationAsync(
        string workspace,
        string? initialMessage = null,
        DirectiveUrgency urgency = DirectiveUrgency.Normal,
        string? directiveId = null,
        CancellationToken ct = default)
        => new(DirectiveOutcome.Refused(SingleTrainReason));

    /// <inheritdoc />
    public ValueTask<DirectiveOutcome> CloseConversationAsync(
        string conversationId,
        CancellationToken ct = default)
        => new(DirectiveOutcome.Refused(SingleTrainReason));

    /// <inheritdoc />
    public ValueTask<DirectiveOutcome> ShowNotificationAsync(
        string text,
        DirectiveUrgency urgency = DirectiveUrgency.Normal,
        string? directiveId = null,
        bool shouldReplace = false,
        SurfacingActions? actions = null,
        CancellationToken ct = default)
    {
        try
        {
            // Normal and any unlisted urgency fall to the default prefix; for example, High with
            // "Disk nearly full" prints "[!] Disk nearly full".
            var prefix = urgency switch
            {
                DirectiveUrgency.Critical => "[!!] ",
                DirectiveUrgency.High => "[!] ",
                DirectiveUrgency.Ambient => "[-] ",
                _ => "[*] ",
            };
            System.Console.Write(prefix);
            System.Console.WriteLine(text);
            // Null actions or an empty list print nothing extra; labels Retry and Skip print "
            // actions: Retry | Skip".
            if (actions?.Actions is { Count: > 0 })
            {
                System.Console.Write("    actions: ");
                System.Console.WriteLine(string.Join(
                    " | ",
                    actions.Actions.Select(a => a.Label)));
            }
            // Honored is returned without consulting directiveId, shouldReplace or the
            // cancellation token.
            return new(DirectiveOutcome.Honored());
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "ShowNotificationAsync failed");
            // A failed console write reaches the caller as a refusal rather than as a thrown
            // exception.
            return new(DirectiveOutcome.Refused(
                "Notification write failed: " + ex.Message));
        }
    }

    /// <inheritdoc />
    public ValueTask<DirectiveOutcome> SurfaceInlineAsync(
        string text,
        string trainId,
        SurfacingActions? actions = null,
        CancellationToken ct = default)
    {
        try
        {
            // Unlike notifications, inline text gets no urgency prefix; trainId is used only in
            // the failure log.
            System.Console.WriteLine(text);
            if (actions?.Actions is { Count: > 0 })
            {
                System.Console.Write("    actions: ");
                System.Console.WriteLine(string.Join(
                    " | ",
                    actions.Actions.Select(a => a.Label)));
            }
            return new(DirectiveOutcome.Honored());
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex,
                "SurfaceInlineAsync failed for {TrainId}", trainId);
            // The refusal reason prefixes the exception message so callers can tell this failure
            // from a notification failure.
            return new(DirectiveOutcome.Refused(
                "Inline surface failed: " + ex.Message));
        }
    }
}
