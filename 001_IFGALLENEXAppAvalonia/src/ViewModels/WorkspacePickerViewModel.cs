using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.GALLENEX.App.Avalonia.ViewModels;

/// <summary>Lists the workspaces to choose from, adds a folder as one, or cancels.</summary>
public partial class WorkspacePickerViewModel : ViewModelBase
{
    private readonly IUnifiedWorkspaceManager? _workspaces;
    private readonly Action<UnifiedWorkspace> _onSelected;
    private readonly Action _onCancel;

    public WorkspacePickerViewModel(IUnifiedWorkspaceManager? workspaces, string? currentOrigin, string? cancelError,
        Action<UnifiedWorkspace> onSelected, Action onCancel)
    {
        _workspaces = workspaces;
        CurrentOriginStr = currentOrigin;
        CancelError = cancelError;
        _onSelected = onSelected;
        _onCancel = onCancel;
        _ = LoadAsync();
    }

    /// <summary>The last workspace, when it is no longer available.</summary>
    public string? CancelError { get; }

    /// <summary>The origin of the current workspace, which the list marks.</summary>
    public string? CurrentOriginStr { get; }

    public ObservableCollection<UnifiedWorkspace> Workspaces { get; } = new();

    [ObservableProperty]
    private bool _isLoading;

    /// <summary>Asks the user for a folder; null when cancelled. The view sets it.</summary>
    public Func<Task<string?>>? PickFolder { get; set; }

    private async Task LoadAsync()
    {
        if (_workspaces is null) return;
        IsLoading = true;
        try
        {
            var all = await _workspaces.ListAllAsync();
            Workspaces.Clear();
            foreach (var workspace in all) Workspaces.Add(workspace);
        }
        finally { IsLoading = false; }
    }

    [RelayCommand]
    private void SelectWorkspace(UnifiedWorkspace workspace) => _onSelected(workspace);

    [RelayCommand]
    private async Task AddWorkspace()
    {
        if (_workspaces is null || PickFolder is null || await PickFolder() is not { } folder) return;
        await _workspaces.RegisterExternalAsync(folder);
        await LoadAsync();
    }

    [RelayCommand]
    private void Cancel() => _onCancel();
}
