using Avalonia.Controls;
using Avalonia.Media;

namespace IF.GALLENEX.App.Avalonia.Views;

/// <summary>The shell's content: the panes and, over them, the workspace picker; zoomed by <see cref="UiZoom"/>.</summary>
public partial class ShellView : UserControl
{
    public ShellView()
    {
        InitializeComponent();
        AttachedToVisualTree += (_, _) => { UiZoom.Changed += ApplyZoom; ApplyZoom(); };
        DetachedFromVisualTree += (_, _) => UiZoom.Changed -= ApplyZoom;
    }

    private void ApplyZoom() => Zoom.LayoutTransform = new ScaleTransform(UiZoom.Scale, UiZoom.Scale);
}
