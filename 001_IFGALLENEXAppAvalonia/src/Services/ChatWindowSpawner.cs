using Avalonia.Controls;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.GALLENEX.App.Avalonia.ViewModels;
using IF.GALLENEX.App.Avalonia.Views;

namespace IF.GALLENEX.App.Avalonia.Services;

/// <summary>The chat window a conversation was opened in, and its new tab.</summary>
public sealed record ChatWindowSpawnResult(string InstanceId, Window Window, ChatTabViewModel Tab);

/// <summary>One chat window per workspace (instance id "chat:{workspace id}"); each call opens a new tab in it.</summary>
public sealed class ChatWindowSpawner(IWindowManager windows, IUnifiedWorkspaceManager workspaces, IShellFactory shells,
    IConversationRegistry conversations) : IChatWindowSpawner
{
    /// <summary>Call on the UI thread. The first message is sent without waiting for the answer.</summary>
    public Task<ChatWindowSpawnResult> OpenForWorkspaceAsync(UnifiedWorkspace workspace, string? initialMessage = null, CancellationToken ct = default)
    {
        var instanceId = "chat:" + workspace.Id;
        var window = windows.GetOrOpen(instanceId, () =>
        {
            var shell = new ShellWindow { DataContext = new MainWindowViewModel(workspaces, shells, conversations, instanceId) { ActiveWorkspace = workspace } };
            shell.FindControl<ContentControl>("ContentArea")!.Content = new ShellView();
            return shell;
        });
        var vm = (MainWindowViewModel)window.DataContext!;
        var tab = vm.NewTab(vm.Panes[0]);
        if (initialMessage is not null)
        {
            tab.Draft = initialMessage;
            _ = tab.SendCommand.ExecuteAsync(null);
        }
        return Task.FromResult(new ChatWindowSpawnResult(instanceId, window, tab));
    }
}
