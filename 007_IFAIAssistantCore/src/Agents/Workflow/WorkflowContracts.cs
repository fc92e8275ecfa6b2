using System;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Agents.Workflow;

public enum WorkflowStatus { Running, Completed, Failed, Cancelled }

/// <summary>What happens when a gate gets no decision before its timeout.</summary>
public enum GateTimeoutPolicy { AutoApprove, Cancel }

/// <summary>Saves and loads workflow state so a run can be resumed.</summary>
public interface IWorkflowCheckpointer
{
    Task SaveAsync(Guid workflowRunId, WorkflowState state, CancellationToken cancellationToken = default);
    Task<WorkflowState?> LoadAsync(Guid workflowRunId, CancellationToken cancellationToken = default);
}

/// <summary>How the workflow engine processes a node.</summary>
public enum NodeType { Agent, Aggregator, Gate, Router }

/// <summary>Asks a human (or a policy) to resolve an approval gate.</summary>
public interface IApprovalHandler
{
    Task<GateApprovalDecision> RequestApprovalAsync(string nodeId, string description, WorkflowState currentState, CancellationToken cancellationToken = default);
}
