/*
 * Lets the user pick a cloud from CloudProvider's list and sign in through a browser-based
 * TokenManager. On success it stores the chosen cloud's key and passes the cloud and the issuer
 * string to the host callback. The observable properties feed the view, and IsBusy blocks a second
 * sign-in while one is running.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IF.GALLENEX.App.Avalonia.Services.Auth;
using Microsoft.Extensions.Logging;

namespace IF.GALLENEX.App.Avalonia.ViewModels;

/// <summary>
/// Login page view model. Drives sovereign-cloud selection and the browser sign-in flow.
/// On success, notifies the host via <see cref="_onAuthenticated"/> so
/// the root view model can navigate to the shell.
/// </summary>
public partial class LoginViewModel : ViewModelBase
{
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Called with the selected cloud and the string returned by AuthenticateAsync, only after
    /// sign-in succeeds.
    /// </summary>
    private readonly Action<CloudOptions, string> _onAuthenticated;

    public LoginViewModel(ILoggerFactory loggerFactory, Action<CloudOptions, string> onAuthenticated)
    {
        _loggerFactory = loggerFactory;
        _onAuthenticated = onAuthenticated;

        Clouds = new ObservableCollection<CloudOptions>(CloudProvider.Clouds);

        // Default to the last-used cloud, falling back to the first supported one.
        var lastKey = CloudProvider.GetLastCloudKey();
        // If no key is saved, or it matches no cloud, the first cloud is chosen; with an empty
        // list this is null, and SignIn then does nothing.
        SelectedCloud = Clouds.FirstOrDefault(c => c.Key == lastKey) ?? Clouds.FirstOrDefault();
    }

    /// <summary>
    /// Parameterless constructor for the XAML loader. Real construction goes through the
    /// two-arg constructor.
    /// </summary>
    public LoginViewModel()
    {
        // A factory with no providers, so nothing is logged, and the callback does nothing.
        _loggerFactory = Microsoft.Extensions.Logging.LoggerFactory.Create(_ => { });
        _onAuthenticated = (_, _) => { };
        Clouds = new ObservableCollection<CloudOptions>(CloudProvider.Clouds);
        SelectedCloud = Clouds.FirstOrDefault();
    }

    public ObservableCollection<CloudOptions> Clouds { get; }

    [ObservableProperty]
    private CloudOptions? _selectedCloud;

    [ObservableProperty]
    private string _statusText = "Select your cloud to sign in.";

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _hasError;

    public string VersionText { get; } =
        System.Reflection.Assembly.GetEntryAssembly()
            ?.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion ?? "0.0.0";

    [RelayCommand]
    private async Task SignIn()
    {
        if (SelectedCloud is null || IsBusy)
        {
            return;
        }

        IsBusy = true;
        HasError = false;
        StatusText = "Authenticating...";

        try
        {
            // The local copy keeps the saved and reported cloud fixed even if SelectedCloud
            // changes during the await.
            var cloud = SelectedCloud;
            var challengeHandler = new DefaultBrowserChallengeHandler(_loggerFactory.CreateLogger<DefaultBrowserChallengeHandler>());
            var tokenManager = new TokenManager(cloud, challengeHandler, _loggerFactory.CreateLogger<TokenManager>());
            var issuer = await tokenManager.AuthenticateAsync();

            // The key is saved only after AuthenticateAsync returns without throwing, so a failed
            // attempt keeps the old default.
            CloudProvider.SaveLastCloudKey(cloud.Key);
            StatusText = "Signed in. Loading...";

            // Because this call is inside the try, an exception from the callback is also reported
            // as a sign-in failure.
            _onAuthenticated(cloud, issuer);
        }
        catch (Exception ex)
        {
            HasError = true;
            StatusText = $"Sign-in failed: {ex.Message}";
            _loggerFactory.CreateLogger<LoginViewModel>().LogError(ex, "Sign-in failed");
        }
        finally
        {
            // IsBusy is reset on both paths so the user can retry.
            IsBusy = false;
        }
    }
}
