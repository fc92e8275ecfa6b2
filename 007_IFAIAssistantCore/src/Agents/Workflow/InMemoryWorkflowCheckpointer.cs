namespace IF.AI.Assistant.Core.Agents.Workflow;

/// <summary>
/// In-memory checkpointer intended for testing and development scenarios where durability
/// across process restarts is not required. All checkpoints are lost when the process exits.
/// </summary>
public sealed class InMemoryWorkflowCheckpointer : IWorkflowCheckpointer
{
    /// <summary>
    /// Dictionary without locking: concurrent saves from parallel runs must be serialised by the
    /// caller. Saving again for the same run ID overwrites the earlier state.
    /// </summary>
    private readonly Dictionary<Guid, WorkflowState> _checkpoints = new();

    /// <inheritdoc />
    public Task SaveAsync(Guid workflowRunId, WorkflowState state, CancellationToken cancellationToken = default)
    {
        _checkpoints[workflowRunId] = state;
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<WorkflowState?> LoadAsync(Guid workflowRunId, CancellationToken cancellationToken = default)
    {
        // A missing run ID yields null, matching the null checkpointer, so callers treat both as
        // "start fresh".
        _checkpoints.TryGetValue(workflowRunId, out var state);
        return Task.FromResult<WorkflowState?>(state);
    }

    /// <summary>Gets the number of checkpoints currently stored in memory.</summary>
    public int Count => _checkpoints.Count;
}
