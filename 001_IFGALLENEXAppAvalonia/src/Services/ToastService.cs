using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using IF.AI.Assistant.Abstractions.Consent;
using IF.AI.Assistant.Abstractions.Directives;
using IF.GALLENEX.App.Avalonia.Views;

namespace IF.GALLENEX.App.Avalonia.Services;

/// <summary>
/// Toasts on the shell window. They stay until the user closes them (expiry zero), so a consent toast
/// cannot vanish before it is answered. As the assistant's consent broker it asks through the memory
/// and persona consent toasts and passes the choice back; a toast closed without a choice denies.
/// </summary>
public sealed class ToastService : IToastService, IConsentBroker
{
    private WindowNotificationManager? _manager;

    /// <summary>Shows the toasts on this window from now on.</summary>
    public void Attach(TopLevel shell) => _manager = new WindowNotificationManager(shell) { Position = NotificationPosition.BottomRight };

    private WindowNotificationManager Manager => _manager ?? throw new InvalidOperationException("No shell window to show toasts on.");

    public Task ShowAsync(string text, DirectiveUrgency urgency = DirectiveUrgency.Background, SurfacingActions? actions = null, CancellationToken ct = default) =>
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            var content = new StackPanel { Spacing = 8, MaxWidth = 360, Margin = new(12) };
            content.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var action in actions?.Actions ?? [])
            {
                var button = new Button { Content = action.Label, Classes = { "nav" } };
                NotificationCard.SetCloseOnClick(button, true);
                buttons.Children.Add(button);
            }
            content.Children.Add(buttons);
            Manager.Show(content, urgency switch
            {
                DirectiveUrgency.Critical => NotificationType.Error,
                DirectiveUrgency.High => NotificationType.Warning,
                _ => NotificationType.Information,
            }, TimeSpan.Zero);
        }, DispatcherPriority.Normal, ct).GetTask();

    public async Task<ConsentDecision> RequestConsentAsync(ConsentRequest request, CancellationToken cancellationToken = default)
    {
        var choice = new TaskCompletionSource<ConsentDecision>(TaskCreationOptions.RunContinuationsAsynchronously);
        void Decide(bool allow) => choice.TrySetResult(allow
            ? new ConsentDecision { Outcome = ConsentOutcome.Allow, GrantScope = ConsentGrantScope.PersonalUser }
            : new ConsentDecision { Outcome = ConsentOutcome.DenyKeepFallback });
        var toast = await Dispatcher.UIThread.InvokeAsync<Control>(() => request.Category == ConsentCategory.Memory
            ? new MemoryConsentToast(request.PayloadPreview ?? "", Decide)
            : new PersonaConsentToast(request.Purpose, request.PayloadPreview, Decide));
        await Dispatcher.UIThread.InvokeAsync(() => Manager.Show(toast, NotificationType.Information, TimeSpan.Zero, onClose: () => Decide(false)));
        // A request given up (e.g. the answer cancelled with Esc) takes its toast away.
        using var cancel = cancellationToken.Register(() =>
        {
            choice.TrySetCanceled(cancellationToken);
            Dispatcher.UIThread.Post(() => Manager.Close(toast));
        });
        return await choice.Task;
    }
}
