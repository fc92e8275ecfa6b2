using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IF.GALLENEX.App.Avalonia.ViewModels;

/// <summary>A pane of tabs; the active tab's <see cref="ChatTabViewModel.IsActive"/> follows <see cref="ActiveTab"/>.</summary>
public partial class PaneViewModel : ViewModelBase
{
    public PaneViewModel()
    {
        // When the active tab leaves the pane, the last remaining one becomes active.
        Tabs.CollectionChanged += (_, _) =>
        {
            if (ActiveTab is null || !Tabs.Contains(ActiveTab))
                ActiveTab = Tabs.LastOrDefault();
        };
    }

    public ObservableCollection<ChatTabViewModel> Tabs { get; } = new();

    [ObservableProperty]
    private ChatTabViewModel? _activeTab;

    partial void OnActiveTabChanged(ChatTabViewModel? oldValue, ChatTabViewModel? newValue)
    {
        if (oldValue is not null) oldValue.IsActive = false;
        if (newValue is not null) newValue.IsActive = true;
    }
}
