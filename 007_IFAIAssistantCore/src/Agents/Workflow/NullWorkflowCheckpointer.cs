/*
 * A no-op checkpointer: SaveAsync discards the state and LoadAsync always returns null, so nothing
 * is stored to resume from. The shared Instance avoids repeated allocation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Agents.Workflow;

public sealed class NullWorkflowCheckpointer : IWorkflowCheckpointer
{
    public static readonly NullWorkflowCheckpointer Instance = new();
    public Task SaveAsync(Guid workflowRunId, WorkflowState state, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
    public Task<WorkflowState?> LoadAsync(Guid workflowRunId, CancellationToken cancellationToken = default) =>
        Task.FromResult<WorkflowState?>(null);
}
