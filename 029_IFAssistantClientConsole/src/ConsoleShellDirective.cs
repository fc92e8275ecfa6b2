/*
 * Serves a terminal client's shell directives: every conversation-management request is refused
 * with one fixed reason, and notifications and inline surfacing become console writes. Each method
 * finishes synchronously and returns an already completed ValueTask. The two output methods format
 * action labels the same way. Any exception from writing is logged as a warning and returned as a
 * Refused outcome instead of escaping. The optional logger is the only state.
 */
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Directives;
using Microsoft.Extensions.Logging;

namespace IF.Assistant.Client.Console;

/// <summary>
/// Concrete <see cref="IShellDirective"/> for the terminal Client.Console shell.
/// It writes to System.Console.
/// A single conversation runs per process, so open/close/focus are refused with a reason;
/// inline and notification surfacing are console output (Honored).
/// </summary>
public sealed class ConsoleShellDirective : IShellDirective
{
    /// <summary>
    /// One reason string shared by the focus, open and close methods, so callers get identical
    /// refusal text from all three.
    /// </summary>
    private const string SingleTrainReason =
        "Console shell hosts a single conversation. Multi-conversation directives are not supported in this client.";

    /// <summary>
    /// May be null when no logger is supplied; every use goes through ?. so failures then surface
    /// only through the returned outcome.
    /// </summary>
    private readonly ILogger<ConsoleShellDirective>? _logger;

    public ConsoleShellDirective(ILogger<ConsoleShellDirective>? logger = null)
    {
        _logger = logger;
    }

    public ValueTask<DirectiveOutcome> FocusConversationAsync(
        string conversationId,
        DirectiveUrgency urgency = DirectiveUrgency.Normal,
        string? directiveId = null,
        bool shouldReplace = false,
        CancellationToken ct = default)
    {
        // Refused whatever the id, urgency or replace flag; no argument is inspected.
        return ValueTask.FromResult(DirectiveOutcome.Refused(SingleTrainReason));
    }

    public ValueTask<DirectiveOutcome> OpenConversationAsync(
        string workspace,
        string? initialMessage = null,
        DirectiveUrgency urgency = DirectiveUrgency.Normal,
        string? directiveId = null,
        CancellationToken ct = default)
    {
        return ValueTask.FromResult(DirectiveOutcome.Refused(SingleTrainReason));
    }

    public ValueTask<DirectiveOutcome> CloseConversationAsync(string conversationId, CancellationToken ct = default)
    {
        return ValueTask.FromResult(DirectiveOutcome.Refused(SingleTrainReason));
    }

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
            // Normal and any unlisted urgency fall to "[*] "; for example High with text "Disk
            // low" prints "[!] Disk low".
            var prefix = urgency switch
            {
                DirectiveUrgency.Critical => "[!!] ",
                DirectiveUrgency.High => "[!] ",
                DirectiveUrgency.Low => "[-] ",
                _ => "[*] "
            };
            System.Console.Write(prefix);
            System.Console.WriteLine(text);
            // A null actions object, null list or empty list makes the lifted comparison false, so
            // no actions line is written.
            if (actions?.Actions?.Count > 0)
            {
                System.Console.Write("    actions: ");
                // Labels are joined with " | ", so labels Yes and No print "    actions: Yes |
                // No".
                System.Console.WriteLine(string.Join(" | ", actions.Actions.Select(a => a.Label)));
            }
            return ValueTask.FromResult(DirectiveOutcome.Honored());
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "ShowNotificationAsync failed");
            // The exception message travels in the refusal reason, so the caller learns the cause
            // even without a logger.
            return ValueTask.FromResult(DirectiveOutcome.Refused($"Notification write failed: {ex.Message}"));
        }
    }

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
            if (actions?.Actions?.Count > 0)
            {
                System.Console.Write("    actions: ");
                System.Console.WriteLine(string.Join(" | ", actions.Actions.Select(a => a.Label)));
            }
            return ValueTask.FromResult(DirectiveOutcome.Honored());
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "SurfaceInlineAsync failed for {TrainId}", trainId);
            return ValueTask.FromResult(DirectiveOutcome.Refused($"Inline surface failed: {ex.Message}"));
        }
    }
}
