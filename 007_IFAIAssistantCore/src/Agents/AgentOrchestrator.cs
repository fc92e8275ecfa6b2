using System.Collections.Concurrent;
using IF.AI.Assistant.Core.Agents.Workflow;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Polyfills;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Orchestrates the execution of multiple agents in parallel.
/// </summary>
public sealed class AgentOrchestrator : IAgentOrchestrator, IDisposable
{
    /// <summary>
    /// Only creates agents; the orchestrator never disposes or otherwise owns the factory.
    /// </summary>
    private readonly IAgentFactory _factory;
    private readonly AgentOrchestrationOptions _options;
    private readonly ILogger<AgentOrchestrator> _logger;
    private readonly ConcurrentDictionary<string, BackgroundAgentTask> _backgroundTasks = new();
    /// <summary>
    /// Shared by every SpawnAsync call on this instance, so MaxConcurrentAgents bounds parallel
    /// agents across all calls, not per call. Background agents do not take a slot here; they are
    /// capped separately by counting live entries.
    /// </summary>
    private readonly SemaphoreSlim _concurrencyLimiter;
    /// <summary>
    /// Without this lock two concurrent SpawnBackgroundAsync calls could both see one free slot and
    /// both add an entry, going past the cap.
    /// </summary>
    private readonly object _backgroundGate = new(); // serializes the caps check with the entry add
    private bool _disposed;

    public AgentOrchestrator(
        IAgentFactory factory,
        AgentOrchestrationOptions? options = null,
        ILogger<AgentOrchestrator>? logger = null)
    {
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _options = options ?? new AgentOrchestrationOptions();
        _logger = logger ?? NullLogger<AgentOrchestrator>.Instance;
        // MaxConcurrentAgents becomes the semaphore's initial count, so a value of zero makes
        // every SpawnAsync wait until cancelled, and a negative value throws here.
        _concurrencyLimiter = new SemaphoreSlim(_options.MaxConcurrentAgents);
    }

    /// <inheritdoc />
    public async Task<AggregatedAgentResults> SpawnAsync(
        IEnumerable<AgentSpec> specs,
        ParallelFailurePolicy policy = ParallelFailurePolicy.ContinueOnError,
        WorkflowState? workflowState = null,
        CancellationToken cancellationToken = default)
    {
        // Materialized once so the count check and the parallel Select enumerate the same items,
        // even if the source is lazy.
        var specList = specs.ToList();
        if (specList.Count == 0)
        {
            // Empty input returns an empty result even under RequireAll, and it never touches the
            // semaphore.
            return new AggregatedAgentResults { Results = [] };
        }

        _logger.LogDebug("Spawning {Count} agents in parallel with policy {Policy}", specList.Count, policy);

        // For FailFast, create a linked cancellation source
        CancellationTokenSource? failFastCts = policy == ParallelFailurePolicy.FailFast
            ? new CancellationTokenSource()
            : null;

        try
        {
            // Both tokens are linked, so either the caller cancelling or the first failing agent
            // stops the others. When the policy is not FailFast, nothing is linked and the
            // caller's token is used directly.
            using var linkedCts = failFastCts != null
                ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, failFastCts.Token)
                : null;

            var effectiveCt = linkedCts?.Token ?? cancellationToken;

            // Execute all agents in parallel
            var results = await Task.WhenAll(
                specList.Select(async spec =>
                {
                    // A cancelled wait leaves before the try, so Release runs only for slots that
                    // were actually taken. A FailFast cancellation here yields a Cancelled result;
                    // a caller cancellation faults the WhenAll.
                    try
                    {
                        await _concurrencyLimiter.WaitAsync(effectiveCt);
                    }
                    catch (OperationCanceledException) when (
                        failFastCts?.IsCancellationRequested == true && !cancellationToken.IsCancellationRequested)
                    {
                        return AgentResult.Cancelled(
                            $"cancelled-{Guid.NewGuid().ToString("N").Substring(0, 6)}", spec);
                    }
                    try
                    {
                        return await ExecuteAgentAsync(spec, failFastCts, effectiveCt, workflowState);
                    }
                    finally
                    {
                        _concurrencyLimiter.Release();
                    }
                }));

            // Check for failures if RequireAll policy
            if (policy == ParallelFailurePolicy.RequireAll)
            {
                // Anything other than Completed counts as a failure here, including Cancelled,
                // TimedOut and Suspended, so this count can be larger than
                // AggregatedAgentResults.FailureCount.
                var failures = results.Where(r => r.Status != AgentStatus.Completed).ToList();
                if (failures.Count > 0)
                {
                    _logger.LogWarning(
                        "RequireAll policy: {FailureCount} of {TotalCount} agents failed",
                        failures.Count,
                        results.Length);

                    // The full results travel inside the exception so callers can still read the
                    // agents that succeeded.
                    throw new AgentExecutionException(
                        $"{failures.Count} of {results.Length} agents failed",
                        new AggregatedAgentResults { Results = results });
                }
            }

            _logger.LogDebug(
                "Completed {SuccessCount}/{TotalCount} agents successfully",
                results.Count(r => r.Status == AgentStatus.Completed),
                results.Length);

            return new AggregatedAgentResults { Results = results };
        }
        finally
        {
            // Disposed only after WhenAll has finished, so no agent can still call Cancel on a
            // disposed source.
            failFastCts?.Dispose();
        }
    }

    /// <inheritdoc />
    public async Task<string> SpawnBackgroundAsync(AgentSpec spec, CancellationToken cancellationToken = default)
    {
        // Cap check and entry add happen under one lock, so two concurrent
        // calls can't both pass the check and then double-add. The deadline
        // set below is self-anchored rather than tied to the caller's token.
        IAgent agent;
        CancellationTokenSource cts;
        BackgroundAgentTask task;
        string? outputFile;

        // Pruning runs outside the lock. It can only remove entries that are already finished, so
        // it cannot lower the active count in a way that lets the cap be passed.
        PruneCompletedTasks();
        lock (_backgroundGate)
        {
            // Active means no CompletedAt yet. A task that has been cancelled but has not finished
            // still holds a slot.
            var activeCount = _backgroundTasks.Values.Count(t => !t.CompletedAt.HasValue);
            if (activeCount >= _options.MaxConcurrentAgents)
            {
                throw new InvalidOperationException(
                    $"{activeCount} background agents are already running, the most allowed at once. " +
                    "Wait for one to finish (check its status) before starting another.");
            }

            var retiered = ApplyTierMapping(spec);
            // The factory call and the directory creation both run inside the lock. If either
            // throws, no entry is added and the slot stays free.
            agent = _factory.CreateAgent(retiered);
            outputFile = GetOutputFilePath(agent.Id);

            cts = new CancellationTokenSource();

            // Hard ceiling: the agent's timeout plus some headroom, but never
            // longer than 15 minutes.
            var deadline = spec.Timeout + TimeSpan.FromSeconds(30);
            // Worked example: a 2 minute timeout gives a 2:30 deadline; a 20 minute timeout is
            // clamped to 15 minutes.
            if (deadline > TimeSpan.FromMinutes(15))
            {
                deadline = TimeSpan.FromMinutes(15);
            }
            cts.CancelAfter(deadline);

            task = new BackgroundAgentTask(agent, cts, outputFile);
            // The indexer overwrites any existing entry, so if the factory returns an id that is
            // already in use, the older task can no longer be reached.
            _backgroundTasks[agent.Id] = task;
        }

        _logger.LogDebug("Starting background agent {AgentId}: {Description}", agent.Id, spec.Description);

        // Start execution and don't await — fire and forget in background. The
        // caller's cancellationToken is deliberately NOT linked in; lifetime is
        // tied to this object plus the CancelAfter deadline above.
        _ = Task.Run(async () =>
        {
            try
            {
                // Background agents run with no workflow state, unlike those started through
                // SpawnAsync.
                var result = await agent.RunAsync(null, cts.Token);
                // Complete is called before the file is written, so GetResult can return the
                // result while the file is still missing or partly written.
                task.Complete(result);

                // Write result to file if specified
                if (!string.IsNullOrEmpty(outputFile))
                {
                    await WriteResultToFileAsync(outputFile, result);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Background agent {AgentId} failed unexpectedly", agent.Id);
                // This catch also runs when the write to the file fails, and then it replaces the
                // successful result already stored with a Failed one.
                task.Complete(AgentResult.Failed(agent.Id, spec, ex.Message));
            }
        }, CancellationToken.None);

        return agent.Id;
    }

    /// <inheritdoc />
    public AgentStatus? GetStatus(string agentId)
    {
        if (_backgroundTasks.TryGetValue(agentId, out var task))
        {
            // Reports the agent's own live status, not the stored result, and gives null for ids
            // that are unknown or already pruned.
            return task.Agent.Status;
        }

        return null;
    }

    /// <inheritdoc />
    public AgentResult? GetResult(string agentId)
    {
        if (_backgroundTasks.TryGetValue(agentId, out var task))
        {
            return task.Result;
        }
        return null;
    }

    /// <inheritdoc />
    public bool Cancel(string agentId)
    {
        // Only tasks without a result can be cancelled, so a second Cancel after the agent has
        // finished returns false.
        if (_backgroundTasks.TryGetValue(agentId, out var task) && task.Result is null)
        {
            task.CancellationSource.Cancel();
            _logger.LogDebug("Cancelled background agent {AgentId}", agentId);
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    public IReadOnlyList<(string AgentId, AgentStatus Status, string Description)> ListAgents()
    {
        return _backgroundTasks.Select(kvp => (
            kvp.Key,
            kvp.Value.Agent.Status,
            kvp.Value.Agent.Spec.Description
        )).ToList();
    }

    /// <summary>
    /// Apply tier mappings from options. ExplicitModel bypasses tier mapping
    /// unless rejected by the allow-list; retier/bypass decisions are logged.
    /// </summary>
    private AgentSpec ApplyTierMapping(AgentSpec spec)
    {
        // Check ExplicitModel first — it overrides tier mapping, but only
        // when allowed by the option (or no allow-list configured).
        if (spec.ExplicitModel is not null)
        {
            // An empty allow-list means any explicit model is accepted.
            if (_options.AllowedExplicitModels.Count > 0 &&
                !_options.AllowedExplicitModels.Contains(spec.ExplicitModel!))
            {
                _logger.LogWarning(
                    "ExplicitModel '{Model}' rejected — not in AllowedExplicitModels. " +
                    "Falling through to tier mapping.",
                    spec.ExplicitModel);
                // The spec is copied with ExplicitModel cleared, and control then falls through to
                // the tier mapping below. Any new AgentSpec property must also be added to both
                // copies in this method.
                spec = new AgentSpec
                {
                    Description = spec.Description,
                    Prompt = spec.Prompt,
                    Type = spec.Type,
                    Personality = spec.Personality,
                    ModelTier = spec.ModelTier,
                    ExplicitModel = null,
                    RunInBackground = spec.RunInBackground,
                    Timeout = spec.Timeout,
                    MaxTurns = spec.MaxTurns,
                    Permissions = spec.Permissions,
                    MaxDepth = spec.MaxDepth
                };
            }
            else
            {
                _logger.LogWarning(
                    "Orchestrator tier mapping bypassed: AgentType={Type} uses ExplicitModel={Model}",
                    spec.Type, spec.ExplicitModel);
                return spec;
            }
        }

        // When no mapping exists for the type, or it maps to the tier the spec already has, the
        // same spec instance is returned.
        if (_options.TierMappings.TryGetValue(spec.Type, out var mappedTier))
        {
            if (mappedTier != spec.ModelTier)
            {
                _logger.LogDebug(
                    "Orchestrator tier mapping: AgentType={Type}, {OldTier} → {NewTier}",
                    spec.Type, spec.ModelTier, mappedTier);

                return new AgentSpec
                {
                    Description = spec.Description,
                    Prompt = spec.Prompt,
                    Type = spec.Type,
                    Personality = spec.Personality,
                    ModelTier = mappedTier,
                    ExplicitModel = spec.ExplicitModel,
                    RunInBackground = spec.RunInBackground,
                    Timeout = spec.Timeout,
                    MaxTurns = spec.MaxTurns,
                    Permissions = spec.Permissions,
                    MaxDepth = spec.MaxDepth
                };
            }
        }
        return spec;
    }

    /// <summary>
    /// Execute a single agent and handle errors.
    /// </summary>
    private async Task<AgentResult> ExecuteAgentAsync(
        AgentSpec spec,
        CancellationTokenSource? failFastCts,
        CancellationToken cancellationToken,
        WorkflowState? workflowState = null)
    {
        try
        {
            var retiered = ApplyTierMapping(spec);
            var agent = _factory.CreateAgent(retiered);
            return await agent.RunAsync(workflowState, cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Cancellation isn't a crash — report it as such rather than
            // polluting the failure counts.
            return AgentResult.Cancelled(
                $"cancelled-{Guid.NewGuid().ToString("N").Substring(0, 6)}", spec);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Agent failed: {Description}", spec.Description);

            // Signal FailFast cancellation
            failFastCts?.Cancel();

            // Return failed result with a short 6-char-hex id.
            return AgentResult.Failed(
                $"failed-{Guid.NewGuid().ToString("N").Substring(0, 6)}",
                spec,
                ex.Message);
        }
    }

    /// <summary>
    /// Get output file path for background agent.
    /// </summary>
    private string? GetOutputFilePath(string agentId)
    {
        if (string.IsNullOrEmpty(_options.OutputDirectory))
        {
            return null;
        }

        // Runs on every background spawn, while the lock is held. It does nothing if the directory
        // already exists.
        Directory.CreateDirectory(_options.OutputDirectory);
        return Path.Combine(_options.OutputDirectory, $"agent-{agentId}.txt");
    }

    /// <summary>
    /// Write agent result to file.
    /// </summary>
    private static async Task WriteResultToFileAsync(string path, AgentResult result)
    {
        var content = $"""
            Agent ID: {result.AgentId}
            Status: {result.Status}
            Description: {result.Spec.Description}
            Execution Time: {result.ExecutionTimeMs}ms

            --- Content ---
            {result.Content}

            --- Error (if any) ---
            {result.Error ?? "(none)"}
            """;

        await Polyfill.WriteAllTextAsync(path, content);
    }

    /// <summary>
    /// Remove completed background agents older than 30 minutes.
    /// </summary>
    private void PruneCompletedTasks()
    {
        // Entries stay visible for 30 minutes after they complete, so the status can still be
        // polled. Pruning happens only when a new background agent is started.
        var cutoff = TimeSpan.FromMinutes(30);
        var now = DateTime.UtcNow;

        foreach (var kvp in _backgroundTasks)
        {
            var task = kvp.Value;
            // Only prune tasks that have actually finished.
            if (task.Result is not null)
            {
                if (task.CompletedAt.HasValue
                    && now - task.CompletedAt.Value > cutoff
                    && _backgroundTasks.TryRemove(kvp.Key, out var removed))
                {
                    // Dispose the per-task CTS the same way Dispose() does, so a
                    // long-lived orchestrator doesn't leak them.
                    removed.CancellationSource.Dispose();
                    _logger.LogDebug("Pruned completed background agent {AgentId}", kvp.Key);
                }
            }
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // Tasks still running are cancelled but not awaited. Their later Complete calls land on
        // objects that have already been removed.
        foreach (var task in _backgroundTasks.Values)
        {
            task.CancellationSource.Cancel();
            task.CancellationSource.Dispose();
        }

        _backgroundTasks.Clear();
        // SpawnAsync calls that are still in flight may call Release on this semaphore after it
        // has been disposed.
        _concurrencyLimiter.Dispose();
    }

    /// <summary>
    /// Internal class to track background agent tasks.
    /// </summary>
    private sealed class BackgroundAgentTask
    {
        public IAgent Agent { get; }
        public CancellationTokenSource CancellationSource { get; }
        public string? OutputFile { get; }

        public AgentResult? Result { get; private set; }
        public DateTime? CompletedAt { get; private set; }

        public BackgroundAgentTask(IAgent agent, CancellationTokenSource cts, string? outputFile)
        {
            Agent = agent;
            CancellationSource = cts;
            OutputFile = outputFile;
        }

        /// <summary>
        /// Result is written before CompletedAt. A reader can therefore briefly see a result with
        /// no completion time, and during that window it counts as active.
        /// </summary>
        public void Complete(AgentResult result)
        {
            Result = result;
            CompletedAt = DateTime.UtcNow;
        }
    }
}
