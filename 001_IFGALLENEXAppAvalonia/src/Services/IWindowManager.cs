/*
 * Declares window tracking keyed by instance id, with an open-window count and an event raised
 * when the last window closes.
 */
using Avalonia.Controls;

namespace IF.GALLENEX.App.Avalonia.Services;

public interface IWindowManager
{
    Window GetOrOpen(string instanceId, Func<Window> factory);
    bool IsOpen(string instanceId);
    int WindowCount { get; }
    event Action LastWindowClosed;
}
