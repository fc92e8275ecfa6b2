using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Memory;
using IF.AI.Assistant.Core.Context;
using IF.AI.Assistant.Core.Tools;
using IF.AI.Assistant.Core.Tools.Mind;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Mind;

/// <summary>
/// A per-user container of "trains" (<see cref="Assistant"/> instances). Owns:
/// <list type="bullet">
///   <item><description>Train roster with event surface (<see cref="TrainSpawned"/>, <see cref="TrainClosed"/>, <see cref="CatalogChanged"/>).</description></item>
///   <item><description>Shared backend resolution via <see cref="MindCompositionContext"/>.</description></item>
///   <item><description>Resident-bounded <see cref="ContextPreservationManager"/> per workspace — at most
///     <see cref="AssistantMindOptions.MaxResidentWorkspaceServices"/> simultaneous CPMs / workspace-memory
///     handles.</description></item>
///   <item><description>Mind-level tools (<see cref="ListTrainsTool"/>, <see cref="SummarizeTrainTool"/>, <see cref="SpawnTrainTool"/>, <see cref="CloseTrainTool"/>, and the Shell-only
///     directive set when the Shell hands a directive service through).</description></item>
/// </list></summary>
public sealed class AssistantMind : IAssistantMind, IDisposable
{
    private readonly object _lock = new();
    private readonly List<TrainRecord> _trains = new();
    private readonly MindCompositionContext _composition;
    private readonly AssistantMindOptions _options;
    private readonly ILogger<AssistantMind> _logger;
    private readonly WorkspaceServices<ContextPreservationManager> _contextPreservation;
    private readonly WorkspaceServices<IWorkspaceMemory> _workspaceMemory;
    private long _trainIdCounter;
    private IReadOnlyList<ITool>? _mindLevelTools;
    private bool _disposed;

    public AssistantMind(
        string userId,
        MindCompositionContext composition,
        AssistantMindOptions? options = null,
        ILogger<AssistantMind>? logger = null)
    {
        if (string.IsNullOrWhiteSpace(userId))
        {
            throw new ArgumentException("UserId must be non-empty.", nameof(userId));
        }

        UserId = userId;
        _composition = composition ?? throw new ArgumentNullException(nameof(composition));
        _options = options ?? new AssistantMindOptions();
        _logger = logger ?? NullLogger<AssistantMind>.Instance;
        // Both caches share one resident limit but are bounded independently of each other.
        _contextPreservation = new WorkspaceServices<ContextPreservationManager>(_options.MaxResidentWorkspaceServices);
        _workspaceMemory = new WorkspaceServices<IWorkspaceMemory>(_options.MaxResidentWorkspaceServices);
    }

    public string UserId { get; }

    public IReadOnlyList<IAssistant> Trains
    {
        get
        {
            lock (_lock)
            {
                return _trains.Select(static r => r.Train).ToArray();
            }
        }
    }

    public IReadOnlyList<TrainCatalogEntry> Catalog
    {
        get
        {
            lock (_lock)
            {
                return _trains.Select(BuildCatalogEntry).ToArray();
            }
        }
    }

    /// <summary>
    /// The mind-level tools to expose to a train: the train-management set always, the
    /// directive set only when <see cref="MindCompositionContext.ShellDirective"/> is present.
    /// </summary>
    public IReadOnlyList<ITool> MindLevelTools
    {
        get
        {
            lock (_lock)
            {
                // The roster is built once on first read and reused, so every train shares the
                // same tool instances. The directive set is fixed by whether a directive service
                // was present on that first read.
                if (_mindLevelTools is not null)
                {
                    return _mindLevelTools;
                }

                var tools = new List<ITool>
                {
                    new ListTrainsTool(this),
                    new SummarizeTrainTool(this),
                    new SpawnTrainTool(this, _composition.WorkspaceManager, _options.MaxSpawnedTrains),
                    new CloseTrainTool(this),
                };

                var directive = _composition.ShellDirective;
                if (directive is not null)
                {
                    tools.Add(new FocusConversationTool(directive));
                    tools.Add(new OpenConversationTool(directive));
                    tools.Add(new ShowNotificationTool(directive));
                    tools.Add(new SurfaceInlineTool(directive));
                }

                _mindLevelTools = tools.ToArray();
                return _mindLevelTools;
            }
        }
    }

    public event EventHandler<TrainEventArgs>? TrainSpawned;
    public event EventHandler<TrainEventArgs>? TrainClosed;
    public event EventHandler? CatalogChanged;

    public IAssistant SpawnTrain(UnifiedWorkspace workspace)
        => SpawnTrainCore(workspace, optionsOverride: null);

    public async Task<IAssistant> SpawnTrainAsync(UnifiedWorkspace workspace, CancellationToken cancellationToken = default)
    {
        if (workspace is null)
        {
            throw new ArgumentNullException(nameof(workspace));
        }

        ThrowIfDisposed();

        AssistantOptions? resolvedOptions = null;
        if (_composition.OptionsFactoryAsync is { } asyncFactory)
        {
            resolvedOptions = await asyncFactory(workspace, cancellationToken).ConfigureAwait(false);
        }

        return SpawnTrainCore(workspace, resolvedOptions);
    }

    private IAssistant SpawnTrainCore(UnifiedWorkspace workspace, AssistantOptions? optionsOverride)
    {
        if (workspace is null)
        {
            throw new ArgumentNullException(nameof(workspace));
        }

        ThrowIfDisposed();

        // Resolve per-workspace services (resident-bounded). Lookup / construct outside the lock —
        // the cache is itself thread-safe.
        ContextPreservationManager? cpm = null;
        if (_composition.ContextPreservationFactory is { } cpmFactory)
        {
            cpm = _contextPreservation.GetOrCreate(workspace, cpmFactory);
        }

        // Workspace memory is constructed up-front for the per-workspace cache; it is not passed to
        // the Assistant directly. Resolve here so the cache stays warm.
        if (_composition.WorkspaceMemoryFactory is { } memFactory)
        {
            _ = _workspaceMemory.GetOrCreate(workspace, memFactory);
        }

        // Tools resolution.
        IReadOnlyList<ITool> trainTools;
        var hostTools = _composition.ToolsFactory?.Invoke(workspace) ?? _composition.DefaultTools;
        var roster = new List<ITool>(hostTools);
        // MindLevelTools takes the lock, so this line must stay outside any lock held on _lock.
        roster.AddRange(MindLevelTools); // each train sees the full mind-level tool set including spawn/close.

        // Gate writes/side-effects behind the mind's approval manager (none = ungated).
        trainTools = ApplyToolWrapping(roster, _composition.ApprovalManager, _composition.ToolResultAuditSink);
        // Per-call workspace-path redaction (scoped to THIS train's workspace; opt-in).
        trainTools = PathRedactingTool.WrapAll(trainTools, workspace, _composition.RedactToolOutputPaths);

        // Resolve options. Precedence: explicit per-call override > per-train factory > shared default.
        // The async factory already ran in SpawnTrainAsync.
        var trainOptions = optionsOverride
            ?? _composition.OptionsFactory?.Invoke(workspace)
            ?? _composition.DefaultOptions;

        // Resolve backend (per-train factory > shared).
        var trainBackend = _composition.BackendFactory?.Invoke(workspace) ?? _composition.Backend;

        // Build the train. Use a logger sharing the same factory so per-train logs are filterable
        // by category. The logger emits the standard ILogger<Assistant> category.
        var trainLogger = _composition.LoggerFactory.CreateLogger<Assistant>();
        var train = new Assistant(
            backend: trainBackend,
            logger: trainLogger,
            options: trainOptions,
            tools: trainTools,
            cloudBrainClient: _composition.CloudBrainClient,
            hatRack: _composition.HatRack,
            modelLadder: _composition.ModelLadder,
            contextPreservationManager: cpm,
            skillRouter: _composition.SkillRouter,
            skillExecutor: _composition.SkillExecutor,
            approvalManager: _composition.ApprovalManager,
            toolResultAuditSink: _composition.ToolResultAuditSink);

        train.SetScopedWorkspace(workspace);
        train.RedactToolOutputPaths = _composition.RedactToolOutputPaths;

        // Assign train id before registering observers so the closures capture a stable value
        // rather than relying on definite-assignment patterns.
        var assignedTrainId = $"train_{System.Threading.Interlocked.Increment(ref _trainIdCounter):d4}";
        train.TrainId = assignedTrainId;

        // Build the TrainRecord first— observers reference it and
        // need its own LastActivity field updated on each QueueStateChanged. Bind train ref via
        // two-step init so observers see a valid TrainRecord by the time events fire.
        TrainRecord? record = null;
        // The observer runs on the train's event thread and may fire before the record is
        // assigned, so it null-checks under the lock rather than assuming the record exists.
        EventHandler<QueueStateChangedEventArgs> stateObserver = (_, _) =>
        {
            lock (_lock)
            {
                if (record is not null)
                    record.LastActivity = DateTimeOffset.UtcNow;
            }
            // Raised outside the lock so subscribers that read Catalog or Trains do not re-enter
            // while the lock is held.
            CatalogChanged?.Invoke(this, EventArgs.Empty);
        };
        EventHandler displayObserver = (_, _) => CatalogChanged?.Invoke(this, EventArgs.Empty);

        record = new TrainRecord(
            TrainId: assignedTrainId,
            Train: train,
            Workspace: workspace,
            StateObserver: stateObserver,
            DisplayNameObserver: displayObserver,
            SpawnedAt: DateTimeOffset.UtcNow);

        // Handlers are attached before the record is added to the roster, so a state change that
        // fires in between updates LastActivity before the train is listed.
        train.QueueStateChanged += stateObserver;
        train.DisplayNameChanged += displayObserver;

        lock (_lock)
        {
            _trains.Add(record);
        }

        // PostSpawn runs after the train is listed, so it can already find the train through
        // GetTrain. An exception thrown here leaves the train registered, and no spawn events are
        // raised for it.
        _composition.PostSpawn?.Invoke(train, workspace);

        _logger.LogDebug(
            "AssistantMind '{UserId}': spawned train '{TrainId}' for workspace '{WorkspaceId}' (resident CPMs={CpmCount})",
            UserId,
            assignedTrainId,
            workspace.Id,
            _contextPreservation.Count);

        TrainSpawned?.Invoke(this, new TrainEventArgs(assignedTrainId, train, workspace));
        CatalogChanged?.Invoke(this, EventArgs.Empty);

        return train;
    }

    public void CloseTrain(IAssistant train)
    {
        if (train is null)
        {
            throw new ArgumentNullException(nameof(train));
        }

        TrainRecord? record = null;
        lock (_lock)
        {
            for (var i = 0; i < _trains.Count; i++)
            {
                if (ReferenceEquals(_trains[i].Train, train))
                {
                    record = _trains[i];
                    _trains.RemoveAt(i);
                    break;
                }
            }
        }

        // Closing a train that is unknown or already closed does nothing and raises no events.
        if (record is null)
        {
            return;
        }

        // Handlers are detached with the exact delegates stored at spawn, which is why the record
        // keeps them. Without this, a closed train would keep raising CatalogChanged.
        train.QueueStateChanged -= record.StateObserver;
        train.DisplayNameChanged -= record.DisplayNameObserver;

        // Best-effort dispose if the train is disposable.
        (train as IDisposable)?.Dispose();

        _logger.LogDebug(
            "AssistantMind '{UserId}': closed train '{TrainId}' (workspace='{WorkspaceId}')",
            UserId,
            record.TrainId,
            record.Workspace.Id);

        // Events are raised after removal and disposal, so handlers already see the train missing
        // from Catalog.
        TrainClosed?.Invoke(this, new TrainEventArgs(record.TrainId, train, record.Workspace));
        CatalogChanged?.Invoke(this, EventArgs.Empty);
    }

    public IAssistant? GetTrain(string trainId)
    {
        if (trainId is null)
        {
            throw new ArgumentNullException(nameof(trainId));
        }

        lock (_lock)
        {
            var record = _trains.FirstOrDefault(r => string.Equals(r.TrainId, trainId, StringComparison.Ordinal));
            return record?.Train;
        }
    }

    /// <summary>
    /// Called while _lock is held, and it reads train state, so the train's getters must not call
    /// back into the mind. OpenTask and RollingSummary are always null here.
    /// </summary>
    private TrainCatalogEntry BuildCatalogEntry(TrainRecord record)
    {
        return new TrainCatalogEntry
        {
            TrainId = record.TrainId,
            WorkspaceId = record.Workspace.Id,
            WorkspaceName = record.Workspace.Name,
            DisplayName = record.Train.DisplayName,
            Phase = record.Train.State,
            QueuedInputCount = record.Train.QueuedInputs.Count,
            LastActivity = record.LastActivity,
            OpenTask = null,
            RollingSummary = null,
        };
    }

    public void Dispose()
    {
        TrainRecord[] toDispose;
        lock (_lock)
        {
            // A second Dispose returns early. Trains are detached and disposed outside the lock,
            // so their dispose code cannot deadlock against observers that take _lock.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            toDispose = _trains.ToArray();
            _trains.Clear();
        }

        // No TrainClosed or CatalogChanged events are raised for trains closed by Dispose.
        foreach (var record in toDispose)
        {
            record.Train.QueueStateChanged -= record.StateObserver;
            record.Train.DisplayNameChanged -= record.DisplayNameObserver;
            (record.Train as IDisposable)?.Dispose();
        }

        _contextPreservation.Dispose();
        _workspaceMemory.Dispose();
    }

    private sealed record TrainRecord(
        string TrainId,
        IAssistant Train,
        UnifiedWorkspace Workspace,
        EventHandler<QueueStateChangedEventArgs> StateObserver,
        EventHandler DisplayNameObserver,
        DateTimeOffset SpawnedAt)
    {
        /// <summary>
        /// Starts at spawn time and is advanced only by queue-state changes, not by display-name
        /// changes.
        /// </summary>
        public DateTimeOffset LastActivity { get; set; } = SpawnedAt;
    }

    /// <summary>
    /// Expose the per-workspace <see cref="IWorkspaceMemory"/> handle so train-management
    /// tools can write into the workspace without each needing to construct one independently.
    /// Returns null when no workspace-memory factory is wired.
    /// </summary>
    internal IWorkspaceMemory? TryGetWorkspaceMemory(UnifiedWorkspace workspace)
    {
        if (_composition.WorkspaceMemoryFactory is null)
        {
            return null;
        }

        // Shares the same bounded cache as spawning, so this call can create a handle for a
        // workspace that has no live train.
        return _workspaceMemory.GetOrCreate(workspace, _composition.WorkspaceMemoryFactory);
    }

    /// <summary>
    /// Wrap the tool roster for a train: every tool gets the <see cref="AuditedTool"/> decorator when a
    /// sink is wired (reusing an existing one over the same sink), and each tool goes through
    /// <see cref="ApprovalGuardedTool.Create"/> over the shared approval manager (reusing an existing
    /// guard instead of layering a second one). No-op when both seams are null.
    /// </summary>
    internal static IReadOnlyList<ITool> ApplyToolWrapping(
        IReadOnlyList<ITool> tools,
        ToolApprovalManager? approval,
        IToolResultAuditSink? auditSink)
    {
        // With neither seam wired, the caller's list is returned as is, not copied.
        if (approval is null && auditSink is null)
            return tools;
        if (tools.Count == 0)
            return tools;

        var wrapped = new List<ITool>(tools.Count);
        foreach (var t in tools)
        {
            var tool = t;
            // An existing audit wrapper is reused only when it targets this same sink. A wrapper
            // over a different sink gets a second audit layer on top.
            if (auditSink is not null
                && (tool is not AuditedTool a || !ReferenceEquals(a.Sink, auditSink)))
            {
                tool = AuditedTool.Create(tool, auditSink);
            }

            if (approval is null)
            {
                wrapped.Add(tool);
                continue;
            }

            // An existing guard is reused only when it uses this approval manager and carries no
            // agent context. Any other guard is wrapped again, which means the new guard sits
            // outside the audit layer.
            wrapped.Add(tool is ApprovalGuardedTool g
                && ReferenceEquals(g.ApprovalManager, approval)
                && g.AgentContext is null
                    ? tool
                    : ApprovalGuardedTool.Create(tool, approval));
        }

        return wrapped;
    }

    private void ThrowIfDisposed()
    {
        // The flag is read without the lock, so a spawn racing with Dispose can pass this check
        // and still register a train after the roster was cleared.
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(AssistantMind));
        }
    }
}
