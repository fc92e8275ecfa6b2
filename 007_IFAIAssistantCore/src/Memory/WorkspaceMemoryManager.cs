using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.AI.Assistant.Core.Memory;

/// <summary>
/// Opens the shared workspace memory of every registered workspace through the
/// <see cref="WorkspaceMemoryStore"/>, so each one's rules and saved discoveries are loaded at start.
/// </summary>
public sealed class WorkspaceMemoryManager
{
    private readonly IUnifiedWorkspaceManager _workspaces;
    private readonly WorkspaceMemoryStore _store;

    public WorkspaceMemoryManager(IUnifiedWorkspaceManager workspaces, WorkspaceMemoryStore store)
    {
        _workspaces = workspaces ?? throw new ArgumentNullException(nameof(workspaces));
        _store = store ?? throw new ArgumentNullException(nameof(store));
    }

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        foreach (var workspace in await _workspaces.ListAllAsync(ct).ConfigureAwait(false))
        {
            if (Directory.Exists(workspace.Path))
                _store.GetOrCreate(workspace.Path);
        }
    }
}
