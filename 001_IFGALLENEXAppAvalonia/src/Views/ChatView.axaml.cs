using Avalonia.Controls;

namespace IF.GALLENEX.App.Avalonia.Views;

/// <summary>The transcript and composer of one chat tab.</summary>
public partial class ChatView : UserControl
{
    public ChatView() => InitializeComponent();
}
