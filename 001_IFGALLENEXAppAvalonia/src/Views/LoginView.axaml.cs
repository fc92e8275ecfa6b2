using Avalonia.Controls;

namespace IF.GALLENEX.App.Avalonia.Views;

/// <summary>Cloud choice and sign-in, shown in the login window.</summary>
public partial class LoginView : UserControl
{
    public LoginView() => InitializeComponent();
}
