namespace IF.GALLENEX.App.Avalonia;

/// <summary>Zoom of the whole shell UI (Ctrl +/−/0); <see cref="Views.ShellView"/> applies <see cref="Scale"/>.</summary>
public static class UiZoom
{
    public static double Scale { get; private set; } = 1.0;

    public static event Action? Changed;

    public static void Increase() => Set(Scale + 0.1);

    public static void Decrease() => Set(Scale - 0.1);

    public static void Reset() => Set(1.0);

    private static void Set(double scale)
    {
        Scale = Math.Clamp(Math.Round(scale, 1), 0.5, 2.0);
        Changed?.Invoke();
    }
}
