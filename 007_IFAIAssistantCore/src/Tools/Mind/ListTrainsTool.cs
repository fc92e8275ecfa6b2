namespace IF.AI.Assistant.Core.Tools.Mind;

using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;

/// <summary>
/// Tool the local LLM calls when the user asks "what conversations are
/// you holding?" or "what are you working on?" Returns a flat catalog of
/// every active train: id, display name, workspace, phase, queue depth,
/// last activity, rolling summary, and any open task.
/// </summary>
public sealed class ListTrainsTool : ToolBase<EmptyParameters>
{
    private readonly IAssistantMind _mind;

    public ListTrainsTool(IAssistantMind mind)
    {
        _mind = mind ?? throw new ArgumentNullException(nameof(mind));
    }

    /// <inheritdoc />
    public override string Name => "ListTrains";

    /// <inheritdoc />
    public override string Description =>
        "Enumerate the active conversations (trains) this assistant is currently holding. " +
        "Use this when the user asks what you are working on, what conversations are open, " +
        "or to find a specific conversation by workspace or display name.";

    /// <inheritdoc />
    public override Task<ToolResult> ExecuteAsync(EmptyParameters parameters, CancellationToken cancellationToken = default)
    {
        // Catalog is read once into a local so the count in the header and the entries listed come
        // from the same reference.
        var catalog = _mind.Catalog;
        if (catalog.Count == 0)
        {
            // An empty catalog yields a success with a plain sentence, never a failure, so the
            // model can report that nothing is active.
            return Task.FromResult(ToolResult.Success("No trains are currently active."));
        }

        var sb = new StringBuilder();
        sb.AppendLine($"Active trains ({catalog.Count}):");
        foreach (var entry in catalog)
        {
            // The u format gives a sortable universal time, e.g. "2024-01-02 03:04:05Z",
            // independent of culture.
            sb.Append(
                $"- {entry.TrainId} | workspace='{entry.WorkspaceName}' ({entry.WorkspaceId}) " +
                $"| display='{entry.DisplayName}' | phase={entry.Phase} | queued={entry.QueuedInputCount} " +
                $"| last-activity={entry.LastActivity:u}");
            // Open task and summary each go on their own indented line under the entry; the
            // AppendLine before each ends the previous line first.
            if (entry.OpenTask is not null)
            {
                sb.AppendLine();
                sb.Append("  open-task: ").Append(entry.OpenTask.Envelope);
            }
            if (entry.RollingSummary is not null)
            {
                sb.AppendLine();
                sb.Append("  summary: ").Append(entry.RollingSummary.Envelope);
            }
            // Terminates the entry so the next "- " line starts fresh; without it entries would
            // run together.
            sb.AppendLine();
        }

        return Task.FromResult(ToolResult.Success(sb.ToString()));
    }
}
