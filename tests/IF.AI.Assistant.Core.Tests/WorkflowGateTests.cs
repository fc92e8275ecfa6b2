/*
 * Tests the approval gate of a workflow graph. Approval lets the run go on to the next agent, with
 * the earlier output in that agent's prompt. Rejection fails the run, and a later executor sharing
 * the same checkpointer can resume it. Each test builds its own scripted backend and orchestrator,
 * so the backend's Seen list holds only that test's agent calls, in call order.
 */
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Core.Agents.Workflow;

namespace IF.AI.Assistant.Core.Tests;

public class WorkflowGateTests
{
    private sealed class Reviewer(GateApprovalAction action) : IApprovalHandler
    {
        public Task<GateApprovalDecision> RequestApprovalAsync(string nodeId, string description, WorkflowState currentState,
            CancellationToken cancellationToken = default) => Task.FromResult(new GateApprovalDecision { Action = action });
    }

    /// <summary>
    /// The chain is plan, then the review gate, then build. It is shared by all tests, which is
    /// harmless since each test brings its own executor and backend.
    /// </summary>
    private static readonly WorkflowGraph Graph = new WorkflowGraphBuilder()
        .AddAgent("plan", new AgentSpec { Description = "plan", Prompt = "plan the release" })
        .AddGate("review", new GateConfig { Description = "ship this plan?" })
        .AddAgent("build", new AgentSpec { Description = "build", Prompt = "build it" })
        .AddEdge("plan", "review").AddEdge("review", "build").SetEntry("plan").Build();

    private static (ScriptedBackend Backend, IAgentOrchestrator Orchestrator) Agents()
    {
        // Only the plan agent's prompt ("plan the release") starts with "plan", so it gets "ship
        // on Friday" and every other prompt gets "built".
        var backend = new ScriptedBackend { Reply = p => p.StartsWith("plan") ? "ship on Friday" : "built" };
        return (backend, new AgentOrchestrator(new AgentFactory(new AgentFactoryOptions { DefaultBackend = backend })));
    }

    [Fact]
    public async Task ApprovedGate_TheNextAgentRunsWithTheFirstOutput()
    {
        var (backend, orchestrator) = Agents();

        var state = await new WorkflowGraphExecutor(orchestrator, new Reviewer(GateApprovalAction.Approve)).ExecuteAsync(Graph);

        Assert.Equal(WorkflowStatus.Completed, state.Status);
        // Seen[1] is the second backend call, the build agent, whose prompt starts with its own
        // Prompt and then carries the plan output.
        Assert.StartsWith("build it", backend.Seen[1].Prompt);
        Assert.Contains("ship on Friday", backend.Seen[1].Prompt);
        Assert.EndsWith("built", state.Get<string>("output_build"));
    }

    [Fact]
    public async Task RejectedGate_StopsTheRun_WhichResumesFromItsCheckpoint()
    {
        var (backend, orchestrator) = Agents();
        var checkpoints = new InMemoryWorkflowCheckpointer();

        var rejected = await new WorkflowGraphExecutor(orchestrator, new Reviewer(GateApprovalAction.Reject), checkpoints).ExecuteAsync(Graph);
        Assert.Equal(WorkflowStatus.Failed, rejected.Status);
        // One call means only plan ran: the rejection stopped the run before build.
        Assert.Single(backend.Seen);

        // A new executor with an approving reviewer but the same checkpointer picks the run up by
        // its id.
        var resumed = await new WorkflowGraphExecutor(orchestrator, new Reviewer(GateApprovalAction.Approve), checkpoints)
            .ResumeAsync(Graph, rejected.WorkflowRunId);
        Assert.Equal(WorkflowStatus.Completed, resumed.Status);
        // Two calls in all: the resume does not run plan again, only build.
        Assert.Equal(2, backend.Seen.Count);
        Assert.Contains("ship on Friday", backend.Seen[1].Prompt);
    }

    [Fact]
    public async Task ResumeAfterARouter_KeepsTheBranchItDidNotSelectPruned()
    {
        var (backend, orchestrator) = Agents();
        var checkpoints = new InMemoryWorkflowCheckpointer();
        // The router always picks "ship", so the docs branch is never selected.
        var graph = new WorkflowGraphBuilder()
            .AddRouter("route", _ => "ship")
            .AddGate("review", new GateConfig { Description = "ship it?" })
            .AddAgent("build", new AgentSpec { Description = "build", Prompt = "build it" })
            .AddAgent("docs", new AgentSpec { Description = "docs", Prompt = "write the docs" })
            .AddEdge("route", "review", "ship").AddEdge("route", "docs", "docs").AddEdge("review", "build")
            .SetEntry("route").Build();

        var rejected = await new WorkflowGraphExecutor(orchestrator, new Reviewer(GateApprovalAction.Reject), checkpoints).ExecuteAsync(graph);
        var resumed = await new WorkflowGraphExecutor(orchestrator, new Reviewer(GateApprovalAction.Approve), checkpoints)
            .ResumeAsync(graph, rejected.WorkflowRunId);

        Assert.Equal(WorkflowStatus.Completed, resumed.Status);
        // Neither the router nor the gate calls the backend, so a single call across both runs
        // shows that build ran and docs stayed pruned after the resume.
        Assert.StartsWith("build it", Assert.Single(backend.Seen).Prompt);
    }
}
