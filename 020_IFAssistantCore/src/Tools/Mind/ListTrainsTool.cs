/*
 * Reads the mind's catalog and renders it as plain text for the model. The output is a header with
 * the count, then one line per train with id, workspace, display name, phase, queued count and
 * last activity, plus indented open-task and summary lines when those are present. The parameters
 * are ignored and cancellation is not observed, since the work is synchronous.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Core.Tools.Mind;

/// <summary>
/// Tool that surfaces the mind's current train catalog so the LLM can reason about
/// other active conversations. Free-text fields are emitted through their nonce
/// envelopes so a malicious train cannot inject instructions into the listing output.
/// </summary>
public sealed class ListTrainsTool : ToolBase<EmptyParameters>
{
    private readonly IAssistantMind _mind;

    public ListTrainsTool(IAssistantMind mind)
    {
        _mind = mind ?? throw new ArgumentNullException(nameof(mind));
    }

    public override string Name => "ListTrains";

    public override string Description =>
        "Enumerate the active conversations (trains) this assistant is currently " +
        "holding. Use this when the user asks what you are working on, what " +
        "conversations are open, or to find a specific conversation by workspace " +
        "or display name.";

    public override Task<ToolResult> ExecuteAsync(
        EmptyParameters parameters,
        CancellationToken cancellationToken = default)
    {
        var catalog = _mind.Catalog;

        if (catalog.Count == 0)
            return Task.FromResult(ToolResult.Success("No trains are currently active."));

        var sb = new StringBuilder();
        sb.AppendLine($"Active trains ({catalog.Count}):");

        foreach (var entry in catalog)
        {
            // The 'u' format writes a sortable universal timestamp ending in Z.
            sb.Append($"- {entry.TrainId} | workspace='{entry.WorkspaceName}' ({entry.WorkspaceId}) | display='{entry.DisplayName}' | phase={entry.Phase} | queued={entry.QueuedInputCount} | last-activity={entry.LastActivity:u}");

            if (entry.OpenTask is not null)
            {
                // Each optional line starts with its own break because the main line was written
                // with Append, not AppendLine.
                sb.AppendLine();
                sb.Append($"  open-task: {entry.OpenTask.Envelope}");
            }

            if (entry.RollingSummary is not null)
            {
                sb.AppendLine();
                sb.Append($"  summary: {entry.RollingSummary.Envelope}");
            }

            // Closes the entry after any optional lines, so the next entry starts on a fresh line.
            sb.AppendLine();
        }

        return Task.FromResult(ToolResult.Success(sb.ToString()));
    }
}
