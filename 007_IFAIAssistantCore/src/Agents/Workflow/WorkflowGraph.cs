using IF.AI.Assistant.Abstractions;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Agents.Workflow;

/// <summary>
/// Immutable representation of a workflow's directed acyclic graph (DAG) structure.
/// Instances are constructed via <see cref="WorkflowGraphBuilder"/> and validated at build time.
/// </summary>
public sealed class WorkflowGraph
{
    /// <summary>All nodes in the graph, keyed by their unique node ID.</summary>
    public IReadOnlyDictionary<string, WorkflowNode> Nodes { get; }

    /// <summary>All directed edges connecting nodes in the graph.</summary>
    public IReadOnlyList<WorkflowEdge> Edges { get; }

    /// <summary>The node ID where execution begins when the workflow runs.</summary>
    public string EntryNodeId { get; }

    /// <summary>
    /// The IDs of nodes that have no outgoing edges — execution terminates at these nodes.
    /// </summary>
    public IReadOnlyCollection<string> TerminalNodeIds { get; }

    /// <summary>
    /// Internal so graphs can only be produced by WorkflowGraphBuilder.Build, which has already
    /// validated structure.
    /// </summary>
    internal WorkflowGraph(
        IReadOnlyDictionary<string, WorkflowNode> nodes,
        IReadOnlyList<WorkflowEdge> edges,
        string entryNodeId,
        IReadOnlyCollection<string> terminalNodeIds)
    {
        Nodes = nodes;
        Edges = edges;
        EntryNodeId = entryNodeId;
        TerminalNodeIds = terminalNodeIds;
    }

    /// <summary>Returns all edges that originate from the specified node.</summary>
    /// <param name="nodeId">The source node to look up outgoing edges for.</param>
    /// <returns>Zero or more edges leaving <paramref name="nodeId"/>.</returns>
    public IEnumerable<WorkflowEdge> GetOutgoingEdges(string nodeId) =>
        Edges.Where(e => e.FromNodeId == nodeId);

    /// <summary>Returns all edges that terminate at the specified node.</summary>
    /// <param name="nodeId">The target node to look up incoming edges for.</param>
    /// <returns>Zero or more edges arriving at <paramref name="nodeId"/>.</returns>
    public IEnumerable<WorkflowEdge> GetIncomingEdges(string nodeId) =>
        Edges.Where(e => e.ToNodeId == nodeId);
}

/// <summary>
/// Represents a single node in a <see cref="WorkflowGraph"/>. Each node has a type that
/// determines how the engine processes it during execution.
/// </summary>
public sealed class WorkflowNode
{
    /// <summary>Gets the unique identifier for this node within the graph.</summary>
    public required string Id { get; init; }

    /// <summary>Gets the processing type that determines how the engine handles this node.</summary>
    public required NodeType Type { get; init; }

    /// <summary>
    /// Gets the agent specification used when <see cref="Type"/> is <see cref="NodeType.Agent"/>.
    /// Ignored for all other node types.
    /// </summary>
    public AgentSpec? AgentSpec { get; init; }

    /// <summary>
    /// Gets the routing function evaluated when <see cref="Type"/> is <see cref="NodeType.Router"/>.
    /// Receives the current workflow state and returns the branch name to follow.
    /// Ignored for all other node types.
    /// </summary>
    public Func<WorkflowState, string>? RouterFunction { get; init; }

    /// <summary>
    /// Gets the gate configuration used when <see cref="Type"/> is <see cref="NodeType.Gate"/>.
    /// Defines the human-review description, timeout, and auto-resolution policy.
    /// Ignored for all other node types.
    /// </summary>
    public GateConfig? GateConfig { get; init; }

    /// <summary>Gets an optional human-readable label shown in logs and event streams.</summary>
    public string? Label { get; init; }
}

/// <summary>
/// Represents a directed edge between two nodes in a <see cref="WorkflowGraph"/>.
/// Edges leaving a <see cref="NodeType.Router"/> node must specify a <see cref="BranchName"/>.
/// </summary>
public sealed class WorkflowEdge
{
    /// <summary>Gets the ID of the source node this edge leaves from.</summary>
    public required string FromNodeId { get; init; }

    /// <summary>Gets the ID of the destination node this edge points to.</summary>
    public required string ToNodeId { get; init; }

    /// <summary>
    /// Gets the branch label for edges that leave a <see cref="NodeType.Router"/> node.
    /// When the router function returns this value, execution follows this edge.
    /// Required for all edges originating from a router node.
    /// </summary>
    public string? BranchName { get; init; }
}

/// <summary>
/// Fluent builder for constructing and validating a <see cref="WorkflowGraph"/>.
/// All structural errors are detected at <see cref="Build"/> time and raise
/// <see cref="InvalidWorkflowException"/>.
/// </summary>
public sealed class WorkflowGraphBuilder
{
    private readonly Dictionary<string, WorkflowNode> _nodes = new();
    private readonly List<WorkflowEdge> _edges = new();
    private string? _entryNodeId;

    /// <summary>
    /// Adds an agent node that spawns and runs an AI agent described by <paramref name="spec"/>.
    /// </summary>
    /// <param name="nodeId">Unique identifier for this node within the graph.</param>
    /// <param name="spec">Agent specification defining the model tier, permissions, and prompt.</param>
    /// <param name="label">Optional human-readable label for logs and events. Defaults to <paramref name="spec"/>'s description.</param>
    /// <returns>This builder instance for fluent chaining.</returns>
    /// <exception cref="InvalidWorkflowException">Thrown when <paramref name="nodeId"/> is already used by another node.</exception>
    public WorkflowGraphBuilder AddAgent(string nodeId, AgentSpec spec, string? label = null)
    {
        // Uniqueness is checked before the spec's null check, so a duplicate ID is reported even
        // when spec is also null.
        ValidateNodeIdUnique(nodeId);
        _nodes[nodeId] = new WorkflowNode
        {
            Id = nodeId,
            Type = NodeType.Agent,
            AgentSpec = spec ?? throw new ArgumentNullException(nameof(spec)),
            Label = label ?? spec.Description
        };
        return this;
    }

    /// <summary>
    /// Adds a synthetic aggregator node that merges the results written by all incoming
    /// agent nodes into a consolidated state under the key <c>"aggregated"</c>.
    /// </summary>
    /// <param name="nodeId">Unique identifier for this node within the graph.</param>
    /// <param name="label">Optional human-readable label. Defaults to <paramref name="nodeId"/>.</param>
    /// <returns>This builder instance for fluent chaining.</returns>
    /// <exception cref="InvalidWorkflowException">Thrown when <paramref name="nodeId"/> is already used by another node.</exception>
    public WorkflowGraphBuilder AddAggregator(string nodeId, string? label = null)
    {
        ValidateNodeIdUnique(nodeId);
        _nodes[nodeId] = new WorkflowNode
        {
            Id = nodeId,
            Type = NodeType.Aggregator,
            Label = label ?? nodeId
        };
        return this;
    }

    /// <summary>
    /// Adds a human-in-the-loop gate node that pauses execution until a human operator
    /// approves, rejects, or modifies and approves the current workflow state.
    /// </summary>
    /// <param name="nodeId">Unique identifier for this node within the graph.</param>
    /// <param name="config">Gate configuration defining timeout, description, and timeout policy.</param>
    /// <param name="label">Optional human-readable label. Defaults to <c>config.Description</c>.</param>
    /// <returns>This builder instance for fluent chaining.</returns>
    /// <exception cref="InvalidWorkflowException">Thrown when <paramref name="nodeId"/> is already used by another node.</exception>
    public WorkflowGraphBuilder AddGate(string nodeId, GateConfig config, string? label = null)
    {
        ValidateNodeIdUnique(nodeId);
        if (config == null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        _nodes[nodeId] = new WorkflowNode
        {
            Id = nodeId,
            Type = NodeType.Gate,
            GateConfig = config,
            Label = label ?? config.Description
        };
        return this;
    }

    /// <summary>
    /// Adds a conditional router node that evaluates <paramref name="routerFunction"/> against
    /// the current state to select which outgoing branch to follow.
    /// Edges leaving this node must use <see cref="AddEdge"/> with a non-null branch name.
    /// </summary>
    /// <param name="nodeId">Unique identifier for this node within the graph.</param>
    /// <param name="routerFunction">Function that receives the current workflow state and returns a branch name.</param>
    /// <param name="label">Optional human-readable label. Defaults to <paramref name="nodeId"/>.</param>
    /// <returns>This builder instance for fluent chaining.</returns>
    /// <exception cref="InvalidWorkflowException">Thrown when <paramref name="nodeId"/> is already used by another node.</exception>
    public WorkflowGraphBuilder AddRouter(
        string nodeId,
        Func<WorkflowState, string> routerFunction,
        string? label = null)
    {
        ValidateNodeIdUnique(nodeId);
        if (routerFunction == null)
        {
            throw new ArgumentNullException(nameof(routerFunction));
        }

        _nodes[nodeId] = new WorkflowNode
        {
            Id = nodeId,
            Type = NodeType.Router,
            RouterFunction = routerFunction,
            Label = label ?? nodeId
        };
        return this;
    }

    /// <summary>
    /// Adds a directed edge from one node to another. For edges leaving a router node,
    /// <paramref name="branchName"/> must be non-null and unique among that node's outgoing edges.
    /// </summary>
    /// <param name="fromNodeId">Source node ID.</param>
    /// <param name="toNodeId">Destination node ID.</param>
    /// <param name="branchName">
    /// Branch label required when <paramref name="fromNodeId"/> identifies a router node.
    /// Null for edges from all other node types.
    /// </param>
    /// <returns>This builder instance for fluent chaining.</returns>
    public WorkflowGraphBuilder AddEdge(string fromNodeId, string toNodeId, string? branchName = null)
    {
        // Edges are not checked here; unknown node IDs, missing branch names and cycles surface
        // only at Build. Duplicate edges are kept as separate entries.
        _edges.Add(new WorkflowEdge
        {
            FromNodeId = fromNodeId,
            ToNodeId = toNodeId,
            BranchName = branchName
        });
        return this;
    }

    /// <summary>
    /// Sets the node where workflow execution begins. If not called, the first node
    /// added to the builder is treated as the entry point.
    /// </summary>
    /// <param name="nodeId">ID of the entry node.</param>
    /// <returns>This builder instance for fluent chaining.</returns>
    public WorkflowGraphBuilder SetEntry(string nodeId)
    {
        _entryNodeId = nodeId;
        return this;
    }

    /// <summary>
    /// Validates the constructed graph and returns an immutable <see cref="WorkflowGraph"/>.
    /// Validation checks: entry node exists, all edge references are valid, no cycles,
    /// all router nodes have at least two branches with non-null names, all gate nodes have
    /// a <see cref="GateConfig"/>, and at least one terminal node exists.
    /// </summary>
    /// <returns>The validated and immutable <see cref="WorkflowGraph"/>.</returns>
    /// <exception cref="InvalidWorkflowException">Thrown when the graph structure is invalid.</exception>
    public WorkflowGraph Build()
    {
        if (_nodes.Count == 0)
        {
            throw new InvalidWorkflowException("Workflow graph must contain at least one node.");
        }

        // Without SetEntry the entry is the first key; Dictionary does not promise insertion
        // order, so set the entry explicitly when it matters.
        var entryNodeId = _entryNodeId ?? _nodes.Keys.First();

        // Only reached when SetEntry named an ID that was never added.
        if (!_nodes.ContainsKey(entryNodeId))
        {
            throw new InvalidWorkflowException($"Entry node '{entryNodeId}' not found in graph.");
        }

        // Validate edges reference existing nodes
        foreach (var edge in _edges)
        {
            if (!_nodes.ContainsKey(edge.FromNodeId))
            {
                throw new InvalidWorkflowException($"Edge references unknown source node '{edge.FromNodeId}'.");
            }
            if (!_nodes.ContainsKey(edge.ToNodeId))
            {
                throw new InvalidWorkflowException($"Edge references unknown target node '{edge.ToNodeId}'.");
            }
        }

        // Validate agent nodes have AgentSpec
        foreach (var node in _nodes.Values)
        {
            // The Add methods already reject null specs and configs; these checks guard the
            // invariant for any node that reaches the dictionary another way.
            if (node.Type == NodeType.Agent && node.AgentSpec == null)
            {
                throw new InvalidWorkflowException($"Agent node '{node.Id}' must have an AgentSpec.");
            }
        }

        // Validate gate nodes have GateConfig
        foreach (var node in _nodes.Values.Where(n => n.Type == NodeType.Gate))
        {
            if (node.GateConfig == null)
            {
                throw new InvalidWorkflowException($"Gate node '{node.Id}' must have a GateConfig.");
            }
        }

        // Validate router nodes have at least 2 outgoing edges with branch names
        foreach (var node in _nodes.Values.Where(n => n.Type == NodeType.Router))
        {
            if (node.RouterFunction == null)
            {
                throw new InvalidWorkflowException($"Router node '{node.Id}' must have a RouterFunction.");
            }

            var outgoingEdges = _edges.Where(e => e.FromNodeId == node.Id).ToList();

            // One branch would make routing pointless, so a router with one or zero edges is
            // rejected.
            if (outgoingEdges.Count < 2)
            {
                throw new InvalidWorkflowException(
                    $"Router node '{node.Id}' must have at least 2 outgoing edges (got {outgoingEdges.Count}).");
            }

            // Duplicate branch names on the same router are not rejected here, despite the AddEdge
            // documentation.
            if (outgoingEdges.Where(e => string.IsNullOrEmpty(e.BranchName)).ToList().Count > 0)
            {
                throw new InvalidWorkflowException(
                    $"All outgoing edges from router node '{node.Id}' must have a BranchName.");
            }
        }

        // Detect cycles using topological sort
        DetectCycles();

        // Identify terminal nodes (nodes with no outgoing edges)
        var nodesWithOutgoing = new HashSet<string>(_edges.Select(e => e.FromNodeId));
        // A node with no edges at all counts as terminal, and nodes unreachable from the entry are
        // not rejected.
        var terminalNodeIds = new HashSet<string>(
            _nodes.Keys.Where(id => !nodesWithOutgoing.Contains(id)));

        // Graph must have at least one terminal node
        if (terminalNodeIds.Count == 0)
        {
            // After DetectCycles passes, a non-empty acyclic graph always has a sink, so this
            // branch is a backstop.
            throw new InvalidWorkflowException(
                "Workflow graph has no terminal nodes — every node has outgoing edges, which implies a cycle.");
        }

        // Copies are taken so later builder calls cannot change a graph already built.
        return new WorkflowGraph(
            new Dictionary<string, WorkflowNode>(_nodes),
            _edges.ToList(),
            entryNodeId,
            terminalNodeIds);
    }

    private void DetectCycles()
    {
        // Kahn's algorithm for topological sort
        var inDegree = new Dictionary<string, int>();
        var adjacency = new Dictionary<string, List<string>>();

        foreach (var nodeId in _nodes.Keys)
        {
            inDegree[nodeId] = 0;
            adjacency[nodeId] = new List<string>();
        }

        foreach (var edge in _edges)
        {
            adjacency[edge.FromNodeId].Add(edge.ToNodeId);
            // Duplicate edges add to in-degree twice and are removed twice below, so they do not
            // produce a false cycle.
            inDegree[edge.ToNodeId]++;
        }

        // Kahn's algorithm: every node left unvisited when the queue empties lies on or downstream
        // of a cycle. Example: A->B, B->C, C->B visits only A, reporting B and C.
        var queue = new Queue<string>(inDegree.Where(kv => kv.Value == 0).Select(kv => kv.Key));
        var visited = new List<string>();

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            visited.Add(current);

            foreach (var neighbor in adjacency[current])
            {
                inDegree[neighbor]--;
                if (inDegree[neighbor] == 0)
                {
                    queue.Enqueue(neighbor);
                }
            }
        }

        if (visited.Count != _nodes.Count)
        {
            // The listed nodes may include ones reachable from a cycle but not on it.
            var cyclicNodes = _nodes.Keys.Except(visited).ToList();
            throw new InvalidWorkflowException(
                $"Workflow graph contains a cycle involving nodes: {string.Join(", ", cyclicNodes)}.");
        }
    }

    private void ValidateNodeIdUnique(string nodeId)
    {
        // Whitespace-only IDs are rejected too, so "  " cannot become a node.
        if (string.IsNullOrWhiteSpace(nodeId))
        {
            throw new ArgumentException("Node ID cannot be null or empty.", nameof(nodeId));
        }
        if (_nodes.ContainsKey(nodeId))
        {
            throw new InvalidWorkflowException($"Duplicate node ID: '{nodeId}'.");
        }
    }
}
