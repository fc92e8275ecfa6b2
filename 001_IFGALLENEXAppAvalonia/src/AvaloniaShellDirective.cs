/*
 * Carries out the assistant's directives in the desktop UI. Train ids are resolved through the
 * conversation registry, and workspace ids, names or aliases through the workspace manager. UI
 * work is moved onto the UI thread with Dispatcher.UIThread.InvokeAsync. An unknown target yields
 * DirectiveOutcome.Refused with a message instead of an exception; otherwise the result is
 * Honored.
 */
using Avalonia.Threading;
using IF.AI.Assistant.Abstractions.Directives;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.GALLENEX.App.Avalonia.Services;
using IF.GALLENEX.App.Avalonia.ViewModels;

namespace IF.GALLENEX.App.Avalonia;

/// <summary>
/// The desktop's <see cref="IShellDirective"/>: notifications become toasts, inline text goes into the
/// train's tab, conversations open in the workspace's chat window, and a conversation (a train id) is
/// focused or closed in its tab.
/// </summary>
public sealed class AvaloniaShellDirective(IToastService toasts, IChatWindowSpawner spawner, IConversationRegistry conversations,
    IWindowManager windows, IUnifiedWorkspaceManager workspaces) : IShellDirective
{
    public ValueTask<DirectiveOutcome> FocusConversationAsync(string conversationId, DirectiveUrgency urgency = DirectiveUrgency.Normal,
        string? directiveId = null, bool shouldReplace = false, CancellationToken ct = default) =>
        OnTabAsync(conversationId, (_, pane, tab) => pane.ActiveTab = tab);

    public ValueTask<DirectiveOutcome> CloseConversationAsync(string conversationId, CancellationToken ct = default) =>
        OnTabAsync(conversationId, (vm, pane, tab) => vm.CloseTabFromPaneCommand.Execute((pane, tab)));

    public async ValueTask<DirectiveOutcome> OpenConversationAsync(string workspace, string? initialMessage = null,
        DirectiveUrgency urgency = DirectiveUrgency.Normal, string? directiveId = null, CancellationToken ct = default)
    {
        // The id must match exactly, while name and alias match ignoring case: "Docs" finds a
        // workspace named "docs". The first match in ListAllAsync order wins.
        var found = (await workspaces.ListAllAsync(ct)).FirstOrDefault(w => w.Id == workspace
            || string.Equals(w.Name, workspace, StringComparison.OrdinalIgnoreCase) || string.Equals(w.Alias, workspace, StringComparison.OrdinalIgnoreCase));
        if (found is null) return DirectiveOutcome.Refused($"No registered workspace '{workspace}'.");
        // The spawner expects to be called on the UI thread, so the call is dispatched there and
        // awaited.
        await Dispatcher.UIThread.InvokeAsync(() => spawner.OpenForWorkspaceAsync(found, initialMessage, ct));
        return DirectiveOutcome.Honored();
    }

    public async ValueTask<DirectiveOutcome> ShowNotificationAsync(string text, DirectiveUrgency urgency = DirectiveUrgency.Normal,
        string? directiveId = null, bool shouldReplace = false, SurfacingActions? actions = null, CancellationToken ct = default)
    {
        await toasts.ShowAsync(text, urgency, actions, ct);
        return DirectiveOutcome.Honored();
    }

    public async ValueTask<DirectiveOutcome> SurfaceInlineAsync(string text, string trainId, SurfacingActions? actions = null, CancellationToken ct = default)
    {
        // Only a registered train id is accepted; the text becomes a new line at the end of that
        // tab's transcript.
        if (conversations.Lookup(trainId) is not { } entry) return DirectiveOutcome.Refused($"No open conversation '{trainId}'.");
        await Dispatcher.UIThread.InvokeAsync(() => entry.Tab.Transcript.Add(text));
        return DirectiveOutcome.Honored();
    }

    private async ValueTask<DirectiveOutcome> OnTabAsync(string trainId, Action<MainWindowViewModel, PaneViewModel, ChatTabViewModel> act)
    {
        // Both the registry entry and its window must be present, because the window's view model
        // is needed to reach the tab.
        if (conversations.Lookup(trainId) is not { } entry || !windows.IsOpen(entry.InstanceId))
            return DirectiveOutcome.Refused($"No open conversation '{trainId}'.");
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The window is known to be open, so the factory should never run; GetOrOpen also
            // activates the window as a side effect.
            var vm = (MainWindowViewModel)windows.GetOrOpen(entry.InstanceId, () => throw new InvalidOperationException()).DataContext!;
            // First throws if no pane holds the tab.
            act(vm, vm.Panes.First(p => p.Tabs.Contains(entry.Tab)), entry.Tab);
        });
        return DirectiveOutcome.Honored();
    }
}
