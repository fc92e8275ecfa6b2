/*
 * Resolves a caller-supplied workspace identifier to a UnifiedWorkspace and asks the mind to spawn
 * a train on it, without involving the shell. The workspace manager's full list is searched first,
 * when one was injected, and the scoped workspaces of live Assistant trains are searched only if
 * that finds nothing. The train cap is checked next, and after spawning the new train's id is
 * recovered from the mind's catalog.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.AI.Assistant.Core.Tools.Mind;

/// <summary>
/// Tool that spawns a train (a new active conversation) on a registered workspace.
/// The tool addresses the workspace by id, case-insensitive name, or alias
/// (id → name → alias). If the supplied identifier matches multiple workspaces,
/// id-exact wins, then name-exact, then alias-exact.
/// </summary>
public sealed class SpawnTrainTool : ToolBase<SpawnTrainParameters>
{
    private readonly IAssistantMind _mind;
    /// <summary>
    /// When null, only the fallback scan over live trains can resolve a workspace.
    /// </summary>
    private readonly IUnifiedWorkspaceManager? _workspaceManager;
    /// <summary>
    /// The default int.MaxValue leaves spawning effectively uncapped. Zero or a negative value
    /// refuses every spawn.
    /// </summary>
    private readonly int _maxSpawnedTrains;

    public SpawnTrainTool(
        IAssistantMind mind,
        IUnifiedWorkspaceManager? workspaceManager = null,
        int maxSpawnedTrains = int.MaxValue)
    {
        _mind = mind ?? throw new ArgumentNullException(nameof(mind));
        _workspaceManager = workspaceManager;
        _maxSpawnedTrains = maxSpawnedTrains;
    }

    public override string Name => "SpawnTrain";

    public override string Description =>
        "INTERNAL: register a new train in the mind's catalog without opening a UI for it. " +
        "Use this only for orchestration / programmatic flows where the user does NOT need " +
        "to see a conversation window. To start a USER-VISIBLE conversation that opens a " +
        "chat window/tab, use OpenConversation instead. " +
        "Pass the workspace id, name, or alias (lookup: id exact -> name case-insensitive " +
        "-> alias).";

    public override async Task<ToolResult> ExecuteAsync(
        SpawnTrainParameters parameters,
        CancellationToken cancellationToken = default)
    {
        if (parameters is null || string.IsNullOrWhiteSpace(parameters.WorkspaceId))
            return ToolResult.Failure("workspaceId is required.");

        var query = parameters.WorkspaceId;

        // Resolve the workspace through the unified manager when available
        // (which exposes Id, Name, and Alias). Prefer id-exact, then name-exact,
        // then alias-exact.
        UnifiedWorkspace? resolved = null;
        if (_workspaceManager is not null)
        {
            var all = await _workspaceManager.ListAllAsync(cancellationToken).ConfigureAwait(false);
            // Three separate passes give the precedence. Example: if workspace A has Name 'Docs'
            // and workspace B has Id 'Docs', the query 'Docs' picks B. Only the id comparison is
            // case-sensitive.
            resolved = all.FirstOrDefault(w => string.Equals(w.Id, query, StringComparison.Ordinal))
                       ?? all.FirstOrDefault(w => string.Equals(w.Name, query, StringComparison.OrdinalIgnoreCase))
                       ?? all.FirstOrDefault(w => string.Equals(w.Alias, query, StringComparison.OrdinalIgnoreCase));
        }
        // Fall back to the workspaces of the mind's live trains if nothing was resolved.
        if (resolved is null)
        {
            foreach (var train in _mind.Trains)
            {
                if (train is not Assistant assistant)
                    continue;

                var ws = assistant.ScopedWorkspace;
                if (ws is null)
                    continue;

                // This fallback takes the first train matching on any key, so id-before-name
                // precedence does not apply here.
                if (string.Equals(ws.Id, query, StringComparison.Ordinal)
                    || string.Equals(ws.Name, query, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(ws.Alias, query, StringComparison.OrdinalIgnoreCase))
                {
                    resolved = ws;
                    break;
                }
            }
        }

        if (resolved is null)
        {
            return ToolResult.Failure(
                $"No registered workspace matches '{query}'. " +
                "Call ListTrains to see available workspaces (id, name, alias), " +
                "or ask the user to register the workspace via the shell.");
        }

        // Checked only after resolution, so an unknown workspace reports the lookup failure even
        // at the limit. Example: a cap of 3 with three live trains refuses, since 3 >= 3.
        if (_mind.Trains.Count >= _maxSpawnedTrains)
            return ToolResult.Failure($"Train limit reached ({_maxSpawnedTrains}). Close a train before spawning another.");

        var spawned = _mind.SpawnTrain(resolved);
        // SpawnTrain returns the train object, not its id, so the last catalog entry whose
        // GetTrain result is that same instance supplies the id. If no entry matches, '(unknown)'
        // is reported and the call still succeeds.
        var newTrainId = _mind.Catalog.LastOrDefault(
            e => ReferenceEquals(_mind.GetTrain(e.TrainId), spawned))?.TrainId ?? "(unknown)";

        return ToolResult.Success(
            $"Spawned train '{newTrainId}' on workspace '{resolved.Name}' ({resolved.Id}).");
    }
}
