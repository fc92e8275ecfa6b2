using System;
using Avalonia.Controls;
using IF.GALLENEX.App.Avalonia.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IF.GALLENEX.App.Avalonia.Views;

/// <summary>
/// Main branded shell: a chrome-less title strip above a content area that hosts
/// the login and, once a user is signed in, the app views.
/// </summary>
public partial class LoginWindow : Window
{
    // Resolved from the service provider; stays null (no logging) if the
    // shell is constructed before the provider/factory is registered.
    private readonly ILogger? _logger;

    public LoginWindow()
    {
        _logger = ServiceLocator.Instance?
            .GetService<ILoggerFactory>()?
            .CreateLogger<LoginWindow>();

        InitializeComponent();

        // A missing or unreadable icon only logs a warning, so the window still opens with the
        // default icon.
        try
        {
            // The stream is disposed when the try block ends, so the icon has to be read from it
            // here.
            using var stream = global::Avalonia.Platform.AssetLoader.Open(
                new Uri("avares://DCS/Assets/app.ico"));
            Icon = new WindowIcon(stream);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "LoginWindow: failed to load app.ico");
        }
    }
}
