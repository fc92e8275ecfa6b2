namespace IF.GALLENEX.App.Avalonia;

/// <summary>The application's root service provider, set by <see cref="App"/> before any window exists.</summary>
public static class ServiceLocator
{
    public static IServiceProvider? Instance { get; set; }
}
