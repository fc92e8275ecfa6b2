using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.GALLENEX.App.Avalonia.Services;

namespace IF.GALLENEX.App.Avalonia.ViewModels;

/// <summary>
/// The shell: the active workspace, the workspace picker and two panes of tabs. The tabs and the
/// workspace are saved on shutdown (tabs.json) and restored by <see cref="RestoreAsync"/>. Each tab's chat
/// is a train of the mind for the active workspace, built at its first message.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    private const string StateFile = "tabs.json";

    public const string MainInstanceId = "main";

    private readonly IUnifiedWorkspaceManager? _workspaces;
    private readonly IShellFactory? _shells;
    private readonly IConversationRegistry? _conversations;
    private readonly string _instanceId;

    public MainWindowViewModel(IUnifiedWorkspaceManager? workspaces, IShellFactory? shells = null,
        IConversationRegistry? conversations = null, string instanceId = MainInstanceId)
    {
        _workspaces = workspaces;
        _shells = shells;
        _conversations = conversations;
        _instanceId = instanceId;
    }

    public ObservableCollection<PaneViewModel> Panes { get; } = [new(), new()];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    private UnifiedWorkspace? _activeWorkspace;

    /// <summary>The open workspace picker, or null.</summary>
    [ObservableProperty]
    private WorkspacePickerViewModel? _picker;

    public string Title => ActiveWorkspace?.Name ?? "DeepCube Studio";

    [RelayCommand]
    private void SwitchWorkspace() => OpenPicker(null);

    private void OpenPicker(string? cancelError) =>
        Picker = new WorkspacePickerViewModel(_workspaces, ActiveWorkspace?.Origin, cancelError,
            workspace => { ActiveWorkspace = workspace; Picker = null; },
            () => Picker = null);

    public ChatTabViewModel NewTab(PaneViewModel pane, string? tabId = null, string title = "New chat")
    {
        var tab = new ChatTabViewModel(tabId, title);
        if (_shells is not null) tab.Ask = (message, ct) => AskAsync(tab, message, ct);
        pane.Tabs.Add(tab);
        pane.ActiveTab = tab;
        return tab;
    }

    /// <summary>With no workspace chosen yet, the picker opens and the message goes unanswered.</summary>
    private async IAsyncEnumerable<string> AskAsync(ChatTabViewModel tab, string message, [EnumeratorCancellation] CancellationToken ct)
    {
        if (tab.Shell is null)
        {
            if (ActiveWorkspace is null)
            {
                OpenPicker(null);
                yield break;
            }
            tab.Shell = await _shells!.BuildAsync(ActiveWorkspace, ct);
            _conversations?.Register(tab.Shell.TrainId, tab, _instanceId);
        }
        await foreach (var chunk in tab.Shell.ProcessStreamingAsync(message, ct)) yield return chunk;
    }

    [RelayCommand]
    private void CloseTabFromPane((PaneViewModel Pane, ChatTabViewModel Tab) target)
    {
        target.Tab.CancelCommand.Execute(null);
        target.Pane.Tabs.Remove(target.Tab);
        if (target.Tab.Shell is { } shell)
        {
            _conversations?.Unregister(shell.TrainId);
            shell.Dispose();
        }
    }

    private sealed record TabState(string TabId, string Title);

    private sealed record PaneState(List<TabState> Tabs, string? ActiveTabId);

    private sealed record ShellState(string? Workspace, List<PaneState> Panes);

    /// <summary>Only the main window's tabs are saved; a workspace's chat window starts afresh.</summary>
    public Task SaveTabStateOnShutdownAsync()
    {
        if (_instanceId != MainInstanceId) return Task.CompletedTask;
        LocalSettings.Write(StateFile, new ShellState(ActiveWorkspace?.Origin,
            Panes.Select(p => new PaneState(p.Tabs.Select(t => new TabState(t.TabId, t.Title)).ToList(), p.ActiveTab?.TabId)).ToList()));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Restores the saved tabs (or opens one new tab) and the last workspace; when that workspace is
    /// gone, or none was saved, the picker opens.
    /// </summary>
    public async Task RestoreAsync()
    {
        var state = LocalSettings.Read<ShellState>(StateFile);
        foreach (var (pane, saved) in Panes.Zip(state?.Panes ?? []))
        {
            foreach (var tab in saved.Tabs) NewTab(pane, tab.TabId, tab.Title);
            pane.ActiveTab = pane.Tabs.FirstOrDefault(t => t.TabId == saved.ActiveTabId) ?? pane.ActiveTab;
        }
        if (Panes.All(p => p.Tabs.Count == 0)) NewTab(Panes[0]);

        IReadOnlyList<UnifiedWorkspace> workspaces = [];
        if (_workspaces is not null)
        {
            await _workspaces.InitializeAsync();
            workspaces = await _workspaces.ListAllAsync();
        }
        ActiveWorkspace = workspaces.FirstOrDefault(w => w.Origin == state?.Workspace && Directory.Exists(w.RootPath));
        if (ActiveWorkspace is null) OpenPicker(state?.Workspace);
    }
}
