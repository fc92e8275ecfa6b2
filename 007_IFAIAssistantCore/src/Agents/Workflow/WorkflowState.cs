using System;
using System.Collections.Generic;
using IF.AI.Assistant.Core.Agents;

namespace IF.AI.Assistant.Core.Agents.Workflow;

/// <summary>
/// Immutable carrier for workflow execution state.
/// No mutation — use With* methods to create new instances.
/// CreateNew() generates a unique WorkflowRunId automatically.
/// </summary>
public sealed class WorkflowState
{
    private readonly IReadOnlyDictionary<string, object> _shared;

    /// <summary>
    /// Maximum number of keys allowed in Shared. Enforced by WithShared().
    /// </summary>
    public const int MaxSharedKeys = 256;

    /// <summary>
    /// Maximum total byte size of Shared (keys + serialized values).
    /// </summary>
    public const int MaxSharedSizeBytes = 512 * 1024; // 512KB

    /// <summary>
    /// Unique identifier for this workflow run.
    /// </summary>
    public Guid WorkflowRunId { get; }

    /// <summary>
    /// Ordered list of node outputs from execution history.
    /// </summary>
    public IReadOnlyList<NodeOutput> History { get; }

    /// <summary>
    /// Current execution status.
    /// </summary>
    public WorkflowStatus Status { get; }

    /// <summary>
    /// Create a new workflow state with a unique run ID.
    /// </summary>
    public static WorkflowState CreateNew()
    {
        // Every new run starts Running with empty Shared and History.
        return new WorkflowState(
            workflowRunId: Guid.NewGuid(),
            shared: new Dictionary<string, object>(),
            history: Array.Empty<NodeOutput>(),
            status: WorkflowStatus.Running
        );
    }

    /// <summary>
    /// Create a new workflow state with a specific run ID.
    /// </summary>
    public static WorkflowState CreateNew(Guid workflowRunId)
    {
        return new WorkflowState(
            workflowRunId: workflowRunId,
            shared: new Dictionary<string, object>(),
            history: Array.Empty<NodeOutput>(),
            status: WorkflowStatus.Running
        );
    }

    /// <summary>
    /// Private constructor for immutable state snapshots.
    /// </summary>
    private WorkflowState(
        Guid workflowRunId,
        IReadOnlyDictionary<string, object> shared,
        IReadOnlyList<NodeOutput> history,
        WorkflowStatus status)
    {
        WorkflowRunId = workflowRunId;
        // The dictionary is stored as given, not copied. Every caller in this class passes either
        // a fresh dictionary or one that is never mutated afterwards.
        _shared = shared;
        History = history;
        Status = status;
    }

    /// <summary>
    /// Retrieve a typed value from Shared. Throws KeyNotFoundException if missing.
    /// Throws InvalidCastException if type mismatch.
    /// </summary>
    public T Get<T>(string key)
    {
        if (!_shared.TryGetValue(key, out var value))
            throw new KeyNotFoundException($"Key '{key}' not found in WorkflowState.Shared.");

        if (value is T typed)
            return typed;

        throw new InvalidCastException(
            $"Key '{key}' is type {value.GetType().Name}, not {typeof(T).Name}.");
    }

    /// <summary>
    /// Attempt to retrieve a typed value from Shared. Returns true if successful.
    /// </summary>
    public bool TryGet<T>(string key, out T value)
    {
        // A stored null, a value of another type, and a missing key all give false.
        if (_shared.TryGetValue(key, out var rawValue) && rawValue is T typed)
        {
            value = typed;
            return true;
        }

        // Callers must check the result, because value is null for reference types and zero for
        // value types.
        value = default!;
        return false;
    }

    /// <summary>
    /// Check if a key exists in Shared.
    /// </summary>
    public bool HasKey(string key) => _shared.ContainsKey(key);

    /// <summary>
    /// Current number of keys in Shared.
    /// </summary>
    public int SharedCount => _shared.Count;

    /// <summary>
    /// Return a NEW WorkflowState with the specified key added/updated in Shared.
    /// Enforces MaxSharedKeys and MaxSharedSizeBytes limits.
    /// </summary>
    /// <exception cref="WorkflowStateLimitException">If limits exceeded.</exception>
    /// <exception cref="WorkflowStateKeyException">If key format invalid.</exception>
    public WorkflowState WithShared(string key, object value)
    {
        ValidateKey(key);

        // The current dictionary is copied rather than edited, so earlier snapshots keep their
        // Shared contents unchanged.
        var newShared = new Dictionary<string, object>(_shared.Count + 1);
        foreach (var kvp in _shared)
            newShared[kvp.Key] = kvp.Value;
        newShared[key] = value;

        // Enforce limits
        if (newShared.Count > MaxSharedKeys)
        {
            // The count is checked after the insert, so overwriting an existing key in a full
            // 256-key state passes. Only adding a 257th new key throws.
            throw new WorkflowStateLimitException(
                $"WorkflowState.Shared exceeds {MaxSharedKeys} key limit (attempted: {newShared.Count}).");
        }

        // Estimate size (keys + string repr of values)
        long estimatedSize = 0;
        foreach (var kvp in newShared)
        {
            // Each char counts as two bytes because .NET strings are UTF-16. A null value counts
            // as zero. For example, key "user_id" (7 chars) with value 12345 ("12345", 5 chars)
            // adds (7 + 5) * 2 = 24 bytes. The whole dictionary is re-summed on every call.
            estimatedSize += (kvp.Key.Length + (kvp.Value?.ToString()?.Length ?? 0)) * 2;
        }

        if (estimatedSize > MaxSharedSizeBytes)
        {
            throw new WorkflowStateLimitException(
                $"WorkflowState.Shared exceeds {MaxSharedSizeBytes / 1024}KB size limit (estimated: {estimatedSize / 1024}KB).");
        }

        // On any throw above, no new state is produced and this instance is left unchanged.
        return new WorkflowState(WorkflowRunId, newShared, History, Status);
    }

    /// <summary>
    /// Return a NEW WorkflowState with the node output appended to History.
    /// </summary>
    public WorkflowState WithNodeOutput(NodeOutput output)
    {
        // History is copied so that earlier snapshots keep their own list.
        var historyList = new List<NodeOutput>(History) { output };
        // _shared is passed on as-is because no With* method mutates it.
        return new WorkflowState(WorkflowRunId, _shared, historyList, Status);
    }

    /// <summary>
    /// Return a NEW WorkflowState with the status changed.
    /// </summary>
    public WorkflowState WithStatus(WorkflowStatus status)
    {
        return new WorkflowState(WorkflowRunId, _shared, History, status);
    }

    /// <summary>
    /// Validate Shared key format: 1-128 chars, letters, digits, '_' and '-' only.
    /// </summary>
    private static void ValidateKey(string key)
    {
        // For a null key, the message reports length 0.
        if (string.IsNullOrEmpty(key) || key.Length > 128)
        {
            throw new WorkflowStateKeyException(
                $"Key must be 1-128 characters, got {key?.Length ?? 0}.");
        }

        foreach (var c in key)
        {
            if (!char.IsLetterOrDigit(c) && c != '_' && c != '-')
            {
                throw new WorkflowStateKeyException(
                    $"Key '{key}' contains invalid character '{c}'. Only [a-zA-Z0-9_-] allowed.");
            }
        }
    }
}

/// <summary>
/// Immutable record of a node's execution result.
/// </summary>
public sealed class NodeOutput
{
    /// <summary>
    /// Node's unique identifier.
    /// </summary>
    public required string NodeId { get; init; }

    /// <summary>
    /// Timestamp when node completed execution.
    /// </summary>
    public DateTimeOffset CompletedAt { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// AgentResult produced by the node (present for agent nodes).
    /// </summary>
    public AgentResult? AgentResult { get; init; }
}

/// <summary>
/// Exception thrown when WorkflowState exceeds key or size limits.
/// </summary>
public sealed class WorkflowStateLimitException : InvalidOperationException
{
    public WorkflowStateLimitException(string message) : base(message) { }
}

/// <summary>
/// Exception thrown when Shared key validation fails.
/// </summary>
public sealed class WorkflowStateKeyException : ArgumentException
{
    public WorkflowStateKeyException(string message) : base(message) { }
}
