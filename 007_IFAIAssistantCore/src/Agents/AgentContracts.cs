/*
 * Shared agent vocabulary: enums for status, kind, model tier, parallel failure handling, response
 * style and tool permissions, plus interfaces for a single runnable agent, a factory that builds
 * agents from specs and maps tiers to model names, and an orchestrator that spawns agents in
 * parallel or in the background and then tracks them by id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Core.Agents.Workflow;

namespace IF.AI.Assistant.Core.Agents;

public enum AgentStatus { Pending, Running, Completed, Failed, Cancelled, Suspended, TimedOut }

public enum AgentType { Explore, Plan, Research, Execute, Custom }

public enum ModelTier { Fast, Standard, Advanced }

public enum ParallelFailurePolicy { ContinueOnError, FailFast, RequireAll }

public enum ResponseStyle { Concise, Conversational, Detailed, Technical }

public enum ToolPermissions { ReadOnly, ReadWrite, Full }

/// <summary>An agent that runs one task.</summary>
public interface IAgent
{
    string Id { get; }
    AgentSpec Spec { get; }
    AgentStatus Status { get; }
    Task<AgentResult> RunAsync(WorkflowState? workflowState = null, CancellationToken cancellationToken = default);
}

/// <summary>Creates agents from their specs.</summary>
public interface IAgentFactory
{
    IAgent CreateAgent(AgentSpec spec);
    IReadOnlyDictionary<ModelTier, string> GetAvailableModels();
}

/// <summary>Runs agents in parallel or in the background.</summary>
public interface IAgentOrchestrator
{
    /// <summary>
    /// ContinueOnError is the default policy. The results of all the specs come back together in
    /// one AggregatedAgentResults.
    /// </summary>
    Task<AggregatedAgentResults> SpawnAsync(IEnumerable<AgentSpec> specs, ParallelFailurePolicy policy = ParallelFailurePolicy.ContinueOnError, WorkflowState? workflowState = null, CancellationToken cancellationToken = default);
    Task<string> SpawnBackgroundAsync(AgentSpec spec, CancellationToken cancellationToken = default);
    /// <summary>
    /// These look an agent up by its id: status and result are nullable, and Cancel reports its
    /// outcome as a bool.
    /// </summary>
    AgentStatus? GetStatus(string agentId);
    AgentResult? GetResult(string agentId);
    bool Cancel(string agentId);
    IReadOnlyList<(string AgentId, AgentStatus Status, string Description)> ListAgents();
}
