using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Workspace;
using IF.GALLENEX.App.Avalonia.ViewModels;
using IF.GALLENEX.App.Avalonia.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IF.GALLENEX.App.Avalonia;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    /// <summary>Login window first; once signed in, the shell window replaces it.</summary>
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var services = new ServiceCollection()
                .AddLogging(logging => logging.AddSimpleConsole())
                .AddWorkspace();
            ServiceLocator.Instance = services.BuildServiceProvider();

            var login = new LoginWindow();
            login.FindControl<ContentControl>("ContentArea")!.Content = new LoginView
            {
                DataContext = new LoginViewModel(ServiceLocator.Instance.GetRequiredService<ILoggerFactory>(),
                    (_, _) => ShowShell(desktop, login)),
            };
            desktop.MainWindow = login;
        }

        base.OnFrameworkInitializationCompleted();
    }

    private static void ShowShell(IClassicDesktopStyleApplicationLifetime desktop, Window login)
    {
        var scope = ServiceLocator.Instance!.CreateScope();
        var vm = new MainWindowViewModel(scope.ServiceProvider.GetService<IUnifiedWorkspaceManager>());
        var shell = new ShellWindow { DataContext = vm };
        shell.SetScope(scope);
        shell.FindControl<ContentControl>("ContentArea")!.Content = new ShellView();
        desktop.MainWindow = shell;
        shell.Show();
        login.Close();
        _ = vm.RestoreAsync();
    }
}
