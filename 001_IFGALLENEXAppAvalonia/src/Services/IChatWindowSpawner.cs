/*
 * Declares an asynchronous operation that opens a chat window for a workspace, with an optional
 * initial message and cancellation.
 */
using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.GALLENEX.App.Avalonia.Services;

public interface IChatWindowSpawner
{
    Task<ChatWindowSpawnResult> OpenForWorkspaceAsync(
        UnifiedWorkspace workspace,
        string? initialMessage = null,
        CancellationToken ct = default);
}
