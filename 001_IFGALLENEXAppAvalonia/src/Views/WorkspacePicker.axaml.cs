/*
 * Gives a WorkspacePickerViewModel a folder-picking delegate whenever it becomes the data context;
 * the delegate opens a single-folder picker through the control's top-level window and returns the
 * chosen local path or null.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using IF.GALLENEX.App.Avalonia.ViewModels;

namespace IF.GALLENEX.App.Avalonia.Views;

public partial class WorkspacePicker : UserControl
{
    public WorkspacePicker()
    {
        InitializeComponent();

        // Runs on every data context change, so each newly assigned view model gets its own
        // delegate.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is WorkspacePickerViewModel vm)
            {
                // Provide folder picker for the host window
                vm.PickFolder = async () =>
                {
                    var topLevel = TopLevel.GetTopLevel(this);
                    // Null when the control isn't attached to a window yet.
                    if (topLevel is null) return null;

                    var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(
                        new FolderPickerOpenOptions
                        {
                            Title = "Select Workspace Folder",
                            AllowMultiple = false
                        });

                    // A cancelled dialog yields an empty list, which becomes null.
                    return folders.Count > 0 ? folders[0].Path.LocalPath : null;
                };
            }
        };
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
