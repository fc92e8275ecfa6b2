using IF.GALLENEX.App.Avalonia.Services;
using IF.GALLENEX.App.Avalonia.ViewModels;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IF.GALLENEX.App.Avalonia.Views;

public partial class ShellWindow : Window
{
    /// <summary>
    /// This can be null when ServiceLocator has no instance yet, which is why every log call uses
    /// ?.
    /// </summary>
    private readonly ILogger? _logger;
    private IServiceScope? _scope;
    private bool _closeInProgress;

    /// <summary>
    /// Only one scope per window; a second call throws rather than replacing the scope and leaving
    /// the first one undisposed.
    /// </summary>
    public void SetScope(IServiceScope scope)
    {
        if (_scope != null)
            throw new InvalidOperationException("Window scope already set");
        _scope = scope;
    }

    public ShellWindow()
    {
        // Resolve the shared logger factory via the static ServiceLocator so
        // the logger exists even when SetScope() hasn't been called yet.
        _logger = ServiceLocator.Instance?.GetService<ILoggerFactory>()?.CreateLogger<ShellWindow>();

        InitializeComponent();

        // A missing or unreadable icon is logged and skipped; the window still opens.
        try
        {
            using var iconStream = AssetLoader.Open(new Uri("avares://DCS/Assets/app.ico"));
            Icon = new WindowIcon(iconStream);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "ShellWindow: failed to load app.ico");
        }

        // Tunneling handler so a global DCS shortcut fires regardless of which
        // control has keyboard focus (a bubble handler on the Window itself
        // would never see keys an inner TextBox handled first).
        AddHandler(InputElement.KeyDownEvent, OnGlobalKeyDown, RoutingStrategies.Tunnel, handledEventsToo: false);

        Closing += OnWindowClosing;
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private async void OnWindowClosing(object? sender, WindowClosingEventArgs e)
    {
        // The first close attempt cancels itself and does the async shutdown work. The posted
        // Close() returns here with the flag already set, so that second attempt goes through
        // uncancelled. The flag is never reset, so the cleanup runs only once.
        if (_closeInProgress) return;
        _closeInProgress = true;
        e.Cancel = true;

        try
        {
            if (DataContext is MainWindowViewModel vm)
            {
                try { await vm.SaveTabStateOnShutdownAsync(); }
                catch (Exception ex) { _logger?.LogWarning(ex, "ShellWindow: SaveTabStateOnShutdownAsync failed"); }
            }

            // Async disposal is preferred when the scope supports it, so async-only services are
            // released properly.
            if (_scope is IAsyncDisposable ad)
            {
                try { await ad.DisposeAsync(); }
                catch (Exception ex) { _logger?.LogWarning(ex, "ShellWindow: scope DisposeAsync failed"); }
            }
            else
            {
                _scope?.Dispose();
            }
        }
        finally
        {
            // Post Close() to the dispatcher rather than calling inline — the
            // Closing event hasn't finished unwinding yet, so calling Close()
            // synchronously would re-enter the handler. Posting lets Avalonia
            // complete its current Closing iteration before we initiate the
            // next one with our flag set.
            Dispatcher.UIThread.Post(Close);
        }
    }

    private void OnGlobalKeyDown(object? sender, KeyEventArgs e)
    {
        // Zoom shortcuts — work from anywhere (composer, sidebar, main content).
        // Bypass focus-scope; explicit user override of default Avalonia behavior.
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            switch (e.Key)
            {
                // Each zoom action accepts both the main-row key and the numeric keypad key.
                case Key.Add:
                case Key.OemPlus:
                    UiZoom.Increase();
                    e.Handled = true;
                    return;
                case Key.Subtract:
                case Key.OemMinus:
                    UiZoom.Decrease();
                    e.Handled = true;
                    return;
                case Key.D0:
                case Key.NumPad0:
                    UiZoom.Reset();
                    e.Handled = true;
                    return;
            }
        }

        // Ctrl with any other key falls through to here, so Ctrl+Esc also cancels.
        if (e.Key != Key.Escape) return;

        // Esc — cancel the active chat tab's running stream. The event is
        // marked handled whenever an active tab exists.
        if (DataContext is MainWindowViewModel vm)
        {
            // Only the first active tab across all panes is cancelled.
            var activeTab = vm.Panes
                .SelectMany(p => p.Tabs)
                .FirstOrDefault(t => t.IsActive);
            if (activeTab is not null)
            {
                activeTab.CancelCommand.Execute(null);
                e.Handled = true;
            }
        }
    }
}
