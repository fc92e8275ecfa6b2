using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.GALLENEX.App.Avalonia.Services;

/// <summary>
/// Builds an <see cref="AvaloniaShell"/> for a given workspace.
/// </summary>
public interface IShellFactory
{
    /// <summary>
    /// With the default token the build cannot be cancelled.
    /// </summary>
    Task<AvaloniaShell> BuildAsync(UnifiedWorkspace workspace, CancellationToken cancellationToken = default);
}
