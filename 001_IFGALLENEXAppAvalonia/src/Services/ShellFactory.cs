using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.DependencyInjection;

namespace IF.GALLENEX.App.Avalonia.Services;

/// <summary>Spawns a train of the mind for the workspace and wraps it in an <see cref="AvaloniaShell"/>.</summary>
/// <remarks>The mind is resolved at the first build: it needs the shell directive, which needs this factory.</remarks>
public sealed class ShellFactory(IServiceProvider services) : IShellFactory
{
    public async Task<AvaloniaShell> BuildAsync(UnifiedWorkspace workspace, CancellationToken cancellationToken = default)
    {
        var mind = services.GetRequiredService<IAssistantMind>();
        return new AvaloniaShell(mind, await mind.SpawnTrainAsync(workspace, cancellationToken));
    }
}
