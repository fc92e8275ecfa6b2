using Avalonia.Controls;

namespace IF.GALLENEX.App.Avalonia.Services;

/// <summary>The open windows by instance id; when the last one closes, <see cref="LastWindowClosed"/> fires.</summary>
public sealed class WindowManager : IWindowManager
{
    private readonly Dictionary<string, Window> _windows = new();

    public event Action? LastWindowClosed;

    public int WindowCount => _windows.Count;

    public bool IsOpen(string instanceId) => _windows.ContainsKey(instanceId);

    /// <summary>An open window is activated; otherwise the factory's window is shown.</summary>
    public Window GetOrOpen(string instanceId, Func<Window> factory)
    {
        if (_windows.TryGetValue(instanceId, out var open))
        {
            open.Activate();
            return open;
        }
        var window = _windows[instanceId] = factory();
        window.Closed += (_, _) =>
        {
            _windows.Remove(instanceId);
            if (_windows.Count == 0) LastWindowClosed?.Invoke();
        };
        window.Show();
        return window;
    }
}
