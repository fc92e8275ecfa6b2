using IF.AI.Assistant.Core.Agents;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Agents.Workflow;

/// <summary>
/// Executes a <see cref="WorkflowGraph"/> using the <see cref="IAgentOrchestrator"/>
/// for agent nodes, evaluating router predicates, and managing state transitions.
/// </summary>
/// <remarks>
/// Execution model:
/// 1. Find nodes with no incoming edges (or all predecessors completed)
/// 2. Execute agent/router nodes using orchestrator
/// 3. Evaluate routers to determine next edges
/// 4. Checkpoint state after each wave
/// 5. Repeat until all nodes completed
/// 6. Return final state
/// </remarks>
public sealed class WorkflowGraphExecutor
{
    private readonly IAgentOrchestrator _orchestrator;
    private readonly IWorkflowCheckpointer _checkpointer;
    private readonly IApprovalHandler _approvalHandler;
    private readonly ILogger<WorkflowGraphExecutor> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowGraphExecutor"/> class.
    /// </summary>
    /// <param name="orchestrator">Agent orchestrator for spawning agents.</param>
    /// <param name="approvalHandler">Handler for human-in-the-loop gate approvals.</param>
    /// <param name="checkpointer">Checkpointer for state persistence (default: in-memory).</param>
    /// <param name="logger">Logger instance.</param>
    public WorkflowGraphExecutor(
        IAgentOrchestrator orchestrator,
        IApprovalHandler approvalHandler,
        IWorkflowCheckpointer? checkpointer = null,
        ILogger<WorkflowGraphExecutor>? logger = null)
    {
        _orchestrator = orchestrator ?? throw new ArgumentNullException(nameof(orchestrator));
        _approvalHandler = approvalHandler ?? throw new ArgumentNullException(nameof(approvalHandler));
        _checkpointer = checkpointer ?? NullWorkflowCheckpointer.Instance;
        _logger = logger ?? NullLogger<WorkflowGraphExecutor>.Instance;
    }

    /// <summary>
    /// Executes a workflow graph starting from the initial state.
    /// </summary>
    /// <param name="graph">The workflow graph to execute.</param>
    /// <param name="initialState">Initial workflow state (or null for new workflow run).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Final workflow state after execution.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="graph"/> is null.</exception>
    public async Task<WorkflowState> ExecuteAsync(
        WorkflowGraph graph,
        WorkflowState? initialState = null,
        CancellationToken cancellationToken = default)
    {
        if (graph is null)
            throw new ArgumentNullException(nameof(graph));

        // A null initialState starts a fresh run with a new WorkflowRunId; a supplied state keeps
        // its id, so checkpoints overwrite the same run.
        var state = initialState ?? WorkflowState.CreateNew();

        _logger.LogDebug("Starting workflow {WorkflowRunId} with {NodeCount} nodes",
            state.WorkflowRunId, graph.Nodes.Count);

        // Rebuilt from History on every call, so any node with an output in History is never run
        // again, including gates and routers.
        var completedNodes = new HashSet<string>();
        // On resume, the branches that routers finished before the checkpoint did not select are
        // pruned again from the branch names they stored.
        var prunedNodes = new HashSet<string>(); // Track pruned router branches

        // If resuming from checkpoint, mark already-completed nodes
        foreach (var output in state.History)
        {
            // Gates and aggregators also append a NodeOutput, so they count as completed on resume
            // just like agents.
            completedNodes.Add(output.NodeId);
            if (graph.Nodes.TryGetValue(output.NodeId, out var done) && done.Type == NodeType.Router)
            {
                state.TryGet<string>($"router_{done.Id}_branch", out var selected);
                foreach (var edge in graph.GetOutgoingEdges(done.Id).Where(e => e.BranchName != selected))
                    PruneSubgraph(edge.ToNodeId, graph, prunedNodes);
            }
        }

        // Find entry nodes (no incoming edges)
        var readyNodes = new List<string>();
        foreach (var nodeId in graph.Nodes.Keys)
        {
            if (completedNodes.Contains(nodeId))
                continue;

            // Entry nodes have no incoming edges at all; FindReadyNodes skips such nodes, so the
            // two lists added below never overlap.
            var hasIncomingEdges = graph.GetIncomingEdges(nodeId).Any();
            if (!hasIncomingEdges)
            {
                readyNodes.Add(nodeId);
            }
        }

        // If resuming, find additional ready nodes
        if (completedNodes.Count > 0)
        {
            // On resume, also picks up nodes whose predecessors all finished before the
            // checkpoint; on a fresh run nothing is completed yet, so only entry nodes are ready.
            readyNodes.AddRange(FindReadyNodes(graph, completedNodes, prunedNodes));
        }

        // Ends when no node has all predecessors completed or pruned. A node whose predecessors
        // never reach either state is never run, yet the run is still marked Completed.
        while (readyNodes.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Categorize nodes: router, agent, aggregator, gate
            var routerNodes = new List<WorkflowNode>();
            var agentNodes = new List<WorkflowNode>();
            var aggregatorNodes = new List<WorkflowNode>();
            var gateNodes = new List<WorkflowNode>();

            foreach (var nodeId in readyNodes)
            {
                // Throws KeyNotFoundException if a ready id is not a key of Nodes; ids come only
                // from Nodes.Keys, so this holds.
                var node = graph.Nodes[nodeId];
                switch (node.Type)
                {
                    case NodeType.Router:
                        routerNodes.Add(node);
                        break;
                    case NodeType.Agent:
                        // An agent node without an AgentSpec goes into no list here and is marked
                        // completed directly, so it is not returned as ready again.
                        if (node.AgentSpec is not null)
                        {
                            agentNodes.Add(node);
                        }
                        else
                        {
                            completedNodes.Add(node.Id);
                        }
                        break;
                    case NodeType.Aggregator:
                        aggregatorNodes.Add(node);
                        break;
                    case NodeType.Gate:
                        gateNodes.Add(node);
                        break;
                }
            }

            // Execute routers first (they determine which branches to take)
            foreach (var router in routerNodes)
            {
                // Routers run before everything else in the wave so their pruning is in
                // prunedNodes before FindReadyNodes picks the next wave.
                state = ExecuteRouter(router, state, graph, prunedNodes);
                completedNodes.Add(router.Id);
                // Checkpoint after each router so a resume does not re-evaluate a router whose
                // output is already in History.
                await CheckpointAsync(state, cancellationToken);
            }

            // Execute approval gates sequentially
            foreach (var gate in gateNodes)
            {
                // Gates run one at a time; each sees the state left by the previous gate,
                // including any ModifyAndApprove change.
                state = await ExecuteGateAsync(gate, state, cancellationToken);

                // Gate rejection or timeout-cancel stops the workflow
                if (state.Status is WorkflowStatus.Failed or WorkflowStatus.Cancelled)
                {
                    // Returns the Failed or Cancelled state without checkpointing it; the last
                    // saved checkpoint is the one before this gate.
                    return state;
                }

                completedNodes.Add(gate.Id);
                await CheckpointAsync(state, cancellationToken);
            }

            // Execute agent nodes in parallel (using orchestrator)
            if (agentNodes.Count > 0)
            {
                // All agent nodes of the wave go to the orchestrator in a single call; routers and
                // gates of the same wave have already updated the state it receives.
                state = await ExecuteAgentsAsync(agentNodes, state, cancellationToken);

                // Check if critical agents failed
                if (state.Status == WorkflowStatus.Failed)
                {
                    // Failed is set only when the orchestrator throws AgentExecutionException;
                    // individual non-completed agent results still let the run continue.
                    return state;
                }

                foreach (var agent in agentNodes)
                {
                    // Every agent in the wave is marked completed, including ones whose result was
                    // not Completed, so their successors still become ready.
                    completedNodes.Add(agent.Id);
                }

                await CheckpointAsync(state, cancellationToken);
            }

            // Execute aggregator nodes (pass through)
            foreach (var aggregator in aggregatorNodes)
            {
                // Aggregators only record an empty output; they are not checkpointed on their own,
                // and the next checkpoint or the final one saves them.
                state = state.WithNodeOutput(new NodeOutput
                {
                    NodeId = aggregator.Id
                });
                completedNodes.Add(aggregator.Id);
            }

            // Find next wave of ready nodes
            readyNodes = FindReadyNodes(graph, completedNodes, prunedNodes);
        }

        // Mark workflow as completed
        state = state.WithStatus(WorkflowStatus.Completed);
        // The final state is saved with Completed status even when some nodes never ran.
        await CheckpointAsync(state, cancellationToken);

        _logger.LogDebug("Workflow {WorkflowRunId} completed: {CompletedCount}/{TotalCount} nodes executed, {PrunedCount} pruned",
            state.WorkflowRunId, completedNodes.Count, graph.Nodes.Count, prunedNodes.Count);

        return state;
    }

    /// <summary>
    /// Resumes a workflow from a checkpoint.
    /// </summary>
    /// <param name="graph">The workflow graph.</param>
    /// <param name="workflowRunId">The workflow run ID to resume.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Final workflow state.</returns>
    /// <exception cref="InvalidOperationException">Thrown when checkpoint not found.</exception>
    public async Task<WorkflowState> ResumeAsync(
        WorkflowGraph graph,
        Guid workflowRunId,
        CancellationToken cancellationToken = default)
    {
        var checkpoint = await _checkpointer.LoadAsync(workflowRunId, cancellationToken);
        if (checkpoint is null)
        {
            throw new InvalidOperationException(
                $"No checkpoint found for workflow run {workflowRunId}. Cannot resume.");
        }

        _logger.LogDebug("Resuming workflow {WorkflowRunId} from checkpoint with {CompletedCount} completed nodes",
            workflowRunId, checkpoint.History.Count);

        // Status is reset to Running because the saved state may carry Failed or Cancelled;
        // History is kept, so finished nodes are skipped.
        return await ExecuteAsync(graph, checkpoint.WithStatus(WorkflowStatus.Running), cancellationToken);
    }

    /// <summary>
    /// Execute a human approval gate.
    /// </summary>
    private async Task<WorkflowState> ExecuteGateAsync(
        WorkflowNode gate,
        WorkflowState state,
        CancellationToken cancellationToken)
    {
        // Non-null is assumed for every Gate node; a gate without GateConfig throws
        // NullReferenceException here.
        var config = gate.GateConfig!;

        _logger.LogDebug("Gate '{GateId}': requesting approval — {Description}", gate.Id, config.Description);

        // Link the gate's timeout with the caller's CancellationToken
        // so the caller's cancellation is not silently swallowed.
        using var gateCts = new CancellationTokenSource(config.Timeout);

        CancellationTokenSource? linkedCts = null;
        try
        {
            // The linked token fires on either the caller's cancellation or the gate timeout, so
            // the handler sees one token for both.
            linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, gateCts.Token);

            GateApprovalDecision decision;
            try
            {
                decision = await _approvalHandler.RequestApprovalAsync(
                    gate.Id, config.Description, state, linkedCts.Token);
            }
            catch (OperationCanceledException) when (gateCts.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
            {
                // Gate's own Timeout expired (not the caller's cancellation)
                _logger.LogWarning("Gate '{GateId}' timed out after {Timeout}", gate.Id, config.Timeout);

                // Any policy other than AutoApprove is treated as cancel.
                if (config.TimeoutPolicy == GateTimeoutPolicy.AutoApprove)
                {
                    decision = GateApprovalDecision.Approve();
                }
                else
                {
                    // On Cancel timeout, mark workflow as Cancelled
                    state = state
                        .WithShared($"gate_{gate.Id}_decision", "timeout_cancelled")
                        .WithNodeOutput(new NodeOutput { NodeId = gate.Id })
                        .WithStatus(WorkflowStatus.Cancelled);
                    return state;
                }
            }

            // An Action value not listed here leaves state unchanged and adds no gate output, so
            // the gate is run again on resume.
            switch (decision.Action)
            {
                case GateApprovalAction.Approve:
                    _logger.LogDebug("Gate '{GateId}': approved", gate.Id);
                    state = state
                        .WithShared($"gate_{gate.Id}_decision", "approved")
                        .WithNodeOutput(new NodeOutput { NodeId = gate.Id });
                    break;

                case GateApprovalAction.Reject:
                    _logger.LogDebug("Gate '{GateId}': rejected", gate.Id);
                    state = state
                        .WithShared($"gate_{gate.Id}_decision", "rejected")
                        .WithNodeOutput(new NodeOutput { NodeId = gate.Id })
                        .WithStatus(WorkflowStatus.Failed);
                    break;

                case GateApprovalAction.ModifyAndApprove:
                    _logger.LogDebug("Gate '{GateId}': modified and approved (key={Key})",
                        gate.Id, decision.ModifyKey);
                    // The modification is applied only when both key and value are present;
                    // otherwise this acts as a plain approve with a different decision marker.
                    if (!string.IsNullOrEmpty(decision.ModifyKey) && decision.ModifyValue is not null)
                    {
                        // ModifyKey goes through ValidateKey and the size limits, so an invalid
                        // key throws out of the gate.
                        state = state.WithShared(decision.ModifyKey, decision.ModifyValue);
                    }
                    state = state
                        .WithShared($"gate_{gate.Id}_decision", "modified_approved")
                        .WithNodeOutput(new NodeOutput { NodeId = gate.Id });
                    break;
            }

            return state;
        }
        finally
        {
            // gateCts is disposed by its using declaration; the linked source is created inside
            // try, so it is disposed here even if the handler throws.
            linkedCts?.Dispose();
        }
    }

    private async Task CheckpointAsync(WorkflowState state, CancellationToken cancellationToken)
    {
        await _checkpointer.SaveAsync(state.WorkflowRunId, state, cancellationToken);
    }

    /// <summary>
    /// Executes a router node to determine the next branch.
    /// </summary>
    /// <remarks>
    /// Updated to track pruned branches. When a router chooses one branch,
    /// all sibling subgraphs are marked for pruning and will be skipped.
    /// </remarks>
    private WorkflowState ExecuteRouter(
        WorkflowNode router,
        WorkflowState state,
        WorkflowGraph graph,
        HashSet<string> prunedNodes)
    {
        // RouterFunction must be set on every Router node; it runs synchronously on the current
        // state.
        var selectedBranch = router.RouterFunction!(state);

        _logger.LogDebug("Router '{RouterId}' selected branch '{Branch}'",
            router.Id, selectedBranch);

        // Find edges from this router with matching branch name
        var outgoingEdges = graph.GetOutgoingEdges(router.Id).ToList();
        // Only the first edge with the selected name is taken; other edges with that same name are
        // not pruned either, since pruning excludes the whole name.
        var matchingEdge = outgoingEdges.FirstOrDefault(e => e.BranchName == selectedBranch);

        if (matchingEdge is null)
        {
            _logger.LogWarning("Router '{RouterId}' returned branch '{Branch}' but no matching edge exists. Available: {Available}",
                router.Id, selectedBranch,
                string.Join(", ", outgoingEdges.Select(e => e.BranchName)));

            // Prune all branches since none match
            foreach (var edge in outgoingEdges)
            {
                // With no matching edge every branch is pruned, yet the router still completes and
                // its chosen name is stored below.
                PruneSubgraph(edge.ToNodeId, graph, prunedNodes);
            }
        }
        else
        {
            // Prune all OTHER branches (not the selected one)
            var branchesToPrune = outgoingEdges.Where(e => e.BranchName != selectedBranch);
            foreach (var edge in branchesToPrune)
            {
                PruneSubgraph(edge.ToNodeId, graph, prunedNodes);
            }
        }

        // Router and gate ids become part of shared keys, so an id with characters outside
        // letters, digits, '_' or '-', or a key over 128 characters, makes this throw.
        state = state.WithShared($"router_{router.Id}_branch", selectedBranch);
        state = state.WithNodeOutput(new NodeOutput { NodeId = router.Id });

        return state;
    }

    /// <summary>
    /// Prunes a subgraph starting from a node.
    /// 
    /// Marks the node and its downstream path as pruned UNLESS they have incoming edges
    /// from non-pruned sources (convergence/join points that can still execute via another path).
    /// 
    /// Example: In a diamond (Router -> A, Router -> B -> C), if A is pruned,
    /// C should NOT be pruned because it has another incoming edge from B.
    /// </summary>
    private static void PruneSubgraph(string nodeId, WorkflowGraph graph, HashSet<string> prunedNodes)
    {
        // If already pruned, no need to process (also prevents cycles in convergence traversal)
        if (prunedNodes.Contains(nodeId))
        {
            return;
        }

        // Check if this node has any incoming edges from non-pruned sources
        var incomingEdges = graph.GetIncomingEdges(nodeId);
        // Edges from routers are ignored, so a node reachable from two router branches is pruned
        // when either branch is rejected, as long as no other live node feeds it.
        var hasNonPrunedIncoming = incomingEdges.Any(e => !prunedNodes.Contains(e.FromNodeId)
            && graph.Nodes[e.FromNodeId].Type != NodeType.Router); // Edges from routers don't count

        // Liveness is judged only at this moment: a predecessor pruned later in the same walk does
        // not re-trigger this check.
        if (hasNonPrunedIncoming)
        {
            // This is a convergence point with other live paths — do NOT prune
            return;
        }

        // Mark this node as pruned
        prunedNodes.Add(nodeId);

        // Recursively prune downstream nodes
        foreach (var outEdge in graph.GetOutgoingEdges(nodeId))
        {
            // The recursion follows every outgoing edge; the pruned check at the top stops cycles,
            // but depth grows with the length of the path.
            PruneSubgraph(outEdge.ToNodeId, graph, prunedNodes);
        }
    }

    /// <summary>
    /// Executes agent nodes (parallel execution via orchestrator).
    /// </summary>
    private async Task<WorkflowState> ExecuteAgentsAsync(
        List<WorkflowNode> agentNodes,
        WorkflowState state,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Executing {Count} agent nodes: {Nodes}",
            agentNodes.Count, string.Join(", ", agentNodes.Select(n => n.Id)));

        // Non-null is guaranteed because only nodes with an AgentSpec were put in agentNodes.
        var agentSpecs = agentNodes.Select(n => n.AgentSpec!).ToList();

        AggregatedAgentResults results;
        try
        {
            // Use orchestrator to spawn and execute agents in parallel
            results = await _orchestrator.SpawnAsync(
                agentSpecs,
                ParallelFailurePolicy.ContinueOnError,
                state,
                cancellationToken);
        }
        catch (AgentExecutionException ex)
        {
            // Critical agent failed - fail the workflow
            _logger.LogWarning(ex, "Workflow level failed: {Message}", ex.Message);
            return state.WithStatus(WorkflowStatus.Failed);
        }

        // Store agent results in node outputs
        for (var i = 0; i < agentNodes.Count && i < results.Results.Count; i++)
        {
            // Results are paired to nodes by position, relying on the orchestrator returning them
            // in spec order; extra nodes or results beyond the shorter list are ignored.
            var agentNode = agentNodes[i];
            var agentResult = results.Results[i];

            state = state.WithNodeOutput(new NodeOutput
            {
                NodeId = agentNode.Id,
                AgentResult = agentResult
            });

            // Store agent output in shared state for downstream nodes
            if (agentResult.Status == AgentStatus.Completed && agentResult.Content is not null)
            {
                // Output is stored as "output_" plus the node id; a node id invalid as a key, or
                // content pushing past the size limit, throws here.
                state = state.WithShared($"output_{agentNode.Id}", agentResult.Content);
            }
        }

        // Check for any non-completed results
        var failedAgents = results.Results.Where(r => r.Status != AgentStatus.Completed).ToList();
        if (failedAgents.Count > 0)
        {
            _logger.LogWarning("Workflow: {FailCount} agent(s) failed", failedAgents.Count);
        }

        return state;
    }

    /// <summary>
    /// Finds non-entry nodes that are ready to execute (all predecessors completed or pruned).
    /// Updated to skip pruned branches.
    /// </summary>
    private static List<string> FindReadyNodes(
        WorkflowGraph graph,
        HashSet<string> completedNodes,
        HashSet<string> prunedNodes)
    {
        var readyNodes = new List<string>();

        foreach (var nodeId in graph.Nodes.Keys)
        {
            // Skip if already completed or pruned
            if (completedNodes.Contains(nodeId) || prunedNodes.Contains(nodeId))
                continue;

            // Materialized because the edges are enumerated twice: once for the count, once for
            // All.
            var incomingEdges = graph.GetIncomingEdges(nodeId).ToList();

            // Entry nodes are handled by the caller
            if (incomingEdges.Count == 0)
                continue;

            // A pruned predecessor counts as finished, so a join node after a pruned branch still
            // runs once its live predecessors complete.
            var allPredecessorsReady = incomingEdges.All(e =>
                completedNodes.Contains(e.FromNodeId) || prunedNodes.Contains(e.FromNodeId));

            if (allPredecessorsReady)
            {
                readyNodes.Add(nodeId);
            }
        }

        return readyNodes;
    }
}
