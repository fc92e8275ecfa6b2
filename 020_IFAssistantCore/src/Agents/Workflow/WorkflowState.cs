namespace IF.Assistant.Core.Agents.Workflow;

/// <summary>
/// Shared state container for workflow execution.
/// </summary>
/// <remarks>
/// State is immutable - <see cref="WithShared"/> and <see cref="WithNodeOutput"/>
/// return new instances rather than mutating. This enables checkpoint/resume.
/// </remarks>
public sealed class WorkflowState
{
    /// <summary>Maximum shared keys in state (#1071).</summary>
    public const int MaxSharedKeys = 256;

    /// <summary>Maximum total shared state size in bytes (512KB) (#1071).</summary>
    public const int MaxSharedSizeBytes = 524_288;
    /// <summary>
    /// Never mutated after construction; WithShared builds a new dictionary, and the other With
    /// methods share this one.
    /// </summary>
    private readonly IReadOnlyDictionary<string, object> _shared;

    /// <summary>Unique identifier for this workflow run.</summary>
    public Guid WorkflowRunId { get; }

    /// <summary>Execution history - all node outputs in order.</summary>
    public IReadOnlyList<NodeOutput> History { get; }

    /// <summary>Current workflow status.</summary>
    public WorkflowStatus Status { get; }

    /// <summary>
    /// Creates a new workflow state with a fresh WorkflowRunId.
    /// </summary>
    public static WorkflowState CreateNew()
    {
        return new WorkflowState(
            workflowRunId: Guid.NewGuid(),
            shared: new Dictionary<string, object>(),
            history: Array.Empty<NodeOutput>(),
            status: WorkflowStatus.Running);
    }

    /// <summary>
    /// Creates a new workflow state with a specific WorkflowRunId (for resume).
    /// </summary>
    public static WorkflowState CreateNew(Guid workflowRunId)
    {
        return new WorkflowState(
            workflowRunId: workflowRunId,
            shared: new Dictionary<string, object>(),
            history: Array.Empty<NodeOutput>(),
            status: WorkflowStatus.Running);
    }

    /// <summary>
    /// Private so every instance comes from CreateNew or a With method; the shared dictionary and
    /// history passed in are not copied here.
    /// </summary>
    private WorkflowState(
        Guid workflowRunId,
        IReadOnlyDictionary<string, object> shared,
        IReadOnlyList<NodeOutput> history,
        WorkflowStatus status)
    {
        WorkflowRunId = workflowRunId;
        _shared = shared;
        History = history;
        Status = status;
    }

    /// <summary>
    /// Gets a value from the shared state.
    /// </summary>
    /// <typeparam name="T">Expected type.</typeparam>
    /// <param name="key">State key.</param>
    /// <returns>Typed value.</returns>
    /// <exception cref="KeyNotFoundException">Key not found.</exception>
    /// <exception cref="InvalidCastException">Value cannot be cast to T.</exception>
    public T Get<T>(string key)
    {
        if (!_shared.TryGetValue(key, out var value))
        {
            throw new KeyNotFoundException($"Key '{key}' not found in WorkflowState.Shared.");
        }

        // The check is a type test, not a conversion: a boxed int read as long fails, and a null
        // value never matches, so Get throws for it.
        if (value is T typed)
        {
            return typed;
        }

        throw new InvalidCastException(
            $"Key '{key}' is type {value.GetType().Name}, not {typeof(T).Name}.");
    }

    /// <summary>
    /// Attempts to get a value from the shared state.
    /// </summary>
    public bool TryGet<T>(string key, out T? value)
    {
        // Returns false both when the key is missing and when the stored value is not a T.
        if (_shared.TryGetValue(key, out var objValue) && objValue is T typed)
        {
            value = typed;
            return true;
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Checks that a key exists in shared state.
    /// </summary>
    public bool HasKey(string key) => _shared.ContainsKey(key);

    /// <summary>
    /// Current number of shared keys.
    /// </summary>
    public int SharedCount => _shared.Count;

    /// <summary>
    /// Returns a new state with an updated shared value.
    /// </summary>
    /// <exception cref="WorkflowStateLimitException">Thrown when key count or total size exceeds limits (#1071).</exception>
    public WorkflowState WithShared(string key, object value)
    {
        // The key is validated before copying, so a bad key throws without allocating.
        ValidateKey(key);

        var newDict = new Dictionary<string, object>(_shared.Count + 1);
        foreach (var kvp in _shared)
        {
            newDict[kvp.Key] = kvp.Value;
        }
        // Overwriting an existing key keeps the count the same, so updates never trip the key
        // limit; only the 257th distinct key throws.
        newDict[key] = value;

        if (newDict.Count > MaxSharedKeys)
        {
            throw new WorkflowStateLimitException(
                $"WorkflowState.Shared exceeds {MaxSharedKeys} key limit (attempted: {newDict.Count}).");
        }

        // Rough size estimate: key + value ToString length * 2 bytes/char
        long estimatedSize = 0;
        foreach (var kvp in newDict)
        {
            // Example: key "abc" with value "hello" gives (3 + 5) * 2 = 16 bytes. Non-string
            // values count by their ToString text, so large objects can estimate small.
            estimatedSize += (kvp.Key.Length + (kvp.Value?.ToString()?.Length ?? 0)) * 2L;
        }
        // The limit is checked on the whole new dictionary, so a replacement that shrinks a value
        // can bring state back under the limit.
        if (estimatedSize > MaxSharedSizeBytes)
        {
            throw new WorkflowStateLimitException(
                $"WorkflowState.Shared exceeds {MaxSharedSizeBytes / 1024}KB size limit (estimated: {estimatedSize / 1024}KB).");
        }

        return new WorkflowState(WorkflowRunId, newDict, History, Status);
    }

    /// <summary>
    /// Returns a new state with an additional node output appended to history.
    /// </summary>
    public WorkflowState WithNodeOutput(NodeOutput output)
    {
        // History is copied on every append, so each node output costs time proportional to the
        // history length.
        var newHistory = new List<NodeOutput>(History) { output };
        // Status and shared values are carried over unchanged; only history grows.
        return new WorkflowState(WorkflowRunId, _shared, newHistory, Status);
    }

    /// <summary>
    /// Returns a new state with an updated workflow status.
    /// </summary>
    public WorkflowState WithStatus(WorkflowStatus status)
    {
        return new WorkflowState(WorkflowRunId, _shared, History, status);
    }

    private static void ValidateKey(string key)
    {
        // Null and empty keys both report length 0 in the message.
        if (string.IsNullOrEmpty(key) || key.Length > 128)
        {
            throw new WorkflowStateKeyException(
                $"Key must be 1-128 characters, got {key?.Length ?? 0}.");
        }

        foreach (var c in key)
        {
            // char.IsLetterOrDigit accepts any Unicode letter or digit, so non-ASCII letters pass
            // this check.
            if (!char.IsLetterOrDigit(c) && c != '_' && c != '-')
            {
                throw new WorkflowStateKeyException(
                    $"Key '{key}' contains invalid character '{c}'. Only [a-zA-Z0-9_-] allowed.");
            }
        }
    }
}

/// <summary>
/// Output from a single node execution.
/// </summary>
public sealed class NodeOutput
{
    /// <summary>Node identifier.</summary>
    public required string NodeId { get; init; }

    /// <summary>Timestamp of completion.</summary>
    public DateTimeOffset CompletedAt { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>Agent execution result (for agent nodes).</summary>
    public AgentResult? AgentResult { get; init; }
}

/// <summary>
/// Exception thrown when WorkflowState key or size limits are exceeded (#1071).
/// </summary>
public sealed class WorkflowStateLimitException : InvalidOperationException
{
    /// <inheritdoc />
    public WorkflowStateLimitException(string message) : base(message)
    {
    }
}

/// <summary>
/// Exception thrown when an invalid state key is provided (#1071).
/// </summary>
public sealed class WorkflowStateKeyException : ArgumentException
{
    /// <inheritdoc />
    public WorkflowStateKeyException(string message) : base(message)
    {
    }
}
