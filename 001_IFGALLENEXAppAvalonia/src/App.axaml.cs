/*
 * Sets up the desktop app: it builds the root service provider from appsettings.json and
 * environment variables, stores it in ServiceLocator, and shows a login window. When the login
 * view model reports success, ShowShell opens the shell through OpenShell, makes it the main
 * window and closes the login window. The app ends only when the window manager reports that its
 * last window has closed. OpenShell gives the shell window a service scope that supplies its
 * workspace manager, attaches the toast service to that window and starts restoring tabs in the
 * background.
 */
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using IF.AI.Assistant.Abstractions.Consent;
using IF.AI.Assistant.Abstractions.Directives;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Core.Features;
using IF.AI.Assistant.Core.Localization;
using IF.AI.Assistant.Memory.Local;
using IF.AI.Assistant.Provider.Azure;
using IF.AI.Assistant.Workspace;
using IF.GALLENEX.App.Avalonia.Services;
using IF.GALLENEX.App.Avalonia.ViewModels;
using IF.GALLENEX.App.Avalonia.Views;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IF.GALLENEX.App.Avalonia;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// Login window first; once signed in, the shell window replaces it. Settings come from appsettings.json
    /// beside the program and the environment (e.g. LLM__Endpoint=http://127.0.0.1:5199/). The app ends
    /// when its last window closes.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            ServiceLocator.Instance = BuildServices(new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .AddEnvironmentVariables()
                .Build());
            var windows = ServiceLocator.Instance.GetRequiredService<IWindowManager>();
            // With explicit shutdown, Avalonia's own closing rules are off, so the app ends only
            // through the handler below, which fires when the window manager's list of open
            // windows becomes empty.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            windows.LastWindowClosed += () => desktop.Shutdown();

            var login = new LoginWindow();
            // The null-forgiving operator asserts that LoginWindow has a ContentControl named
            // ContentArea; without one this line throws.
            login.FindControl<ContentControl>("ContentArea")!.Content = new LoginView
            {
                DataContext = new LoginViewModel(ServiceLocator.Instance.GetRequiredService<ILoggerFactory>(),
                    (_, _) => ShowShell(desktop, login)),
            };
            // Registering the login window under "login" puts it in the window manager's count, so
            // closing it later is tracked like any other window.
            desktop.MainWindow = windows.GetOrOpen("login", () => login);
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>The desktop's services: the workspaces, the assistant's mind (LLM settings), its tools and memory, and the shell services.</summary>
    public static ServiceProvider BuildServices(IConfiguration settings)
    {
        AzureManagedOpenAIExtensions.EnsureRegistered();
        // ToastService is registered once, and IToastService and IConsentBroker resolve to that
        // same singleton, so the window attached in OpenShell is also where consent toasts appear.
        return new ServiceCollection()
            .AddLogging(logging => logging.AddConfiguration(settings.GetSection("Logging")).AddSimpleConsole())
            .AddWorkspace(o => settings.GetSection("Workspaces").Bind(o))
            .AddSingleton<ToastService>()
            .AddSingleton<IToastService>(sp => sp.GetRequiredService<ToastService>())
            .AddSingleton<IConsentBroker>(sp => sp.GetRequiredService<ToastService>())
            .AddSingleton<IWindowManager, WindowManager>()
            .AddSingleton<IConversationRegistry, ConversationRegistry>()
            .AddSingleton<IShellFactory, ShellFactory>()
            .AddSingleton<IChatWindowSpawner, ChatWindowSpawner>()
            .AddSingleton<IShellDirective, AvaloniaShellDirective>()
            .AddSingleton<IWorkspaceGuard, WorkspaceGuard>()
            .AddAssistantMind(settings.GetSection("LLM"))
            .AddCoreTools()
            .AddLocalUserMemory(o => settings.GetSection("Memory").Bind(o))
            .AddWorkspaceLocalization(Path.Combine(LocalSettings.Folder, "consent"))
            .BuildServiceProvider();
    }

    /// <summary>Opens the main shell window (instance "main") with its toasts, and restores its tabs and workspace.</summary>
    public static ShellWindow OpenShell(IServiceProvider services)
    {
        // The scope is not disposed here; it is handed to the window through SetScope below.
        var scope = services.CreateScope();
        // The workspace manager comes from the scope and may be null, which the view model
        // accepts; the shell factory and conversation registry come from the root provider.
        var vm = new MainWindowViewModel(scope.ServiceProvider.GetService<IUnifiedWorkspaceManager>(),
            services.GetRequiredService<IShellFactory>(), services.GetRequiredService<IConversationRegistry>());
        // The cast assumes that whatever window is registered under the main instance id is a
        // ShellWindow.
        var shell = (ShellWindow)services.GetRequiredService<IWindowManager>().GetOrOpen(MainWindowViewModel.MainInstanceId, () =>
        {
            var window = new ShellWindow { DataContext = vm };
            window.SetScope(scope);
            window.FindControl<ContentControl>("ContentArea")!.Content = new ShellView();
            return window;
        });
        // Each call to Attach replaces the toast manager, so toasts go to this window from now on.
        services.GetRequiredService<ToastService>().Attach(shell);
        // RestoreAsync is not awaited, so the window shows while its tabs and workspace load.
        _ = vm.RestoreAsync();
        return shell;
    }

    private static void ShowShell(IClassicDesktopStyleApplicationLifetime desktop, Window login)
    {
        // The shell is opened before the login window closes, so the window count never reaches
        // zero during the handover and LastWindowClosed does not end the app.
        desktop.MainWindow = OpenShell(ServiceLocator.Instance!);
        login.Close();
    }
}
