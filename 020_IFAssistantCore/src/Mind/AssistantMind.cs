/*
 * Tracks a user's live assistant trains in a lock-guarded list of records. Each record holds the
 * train, its workspace, the two event handlers subscribed to it and a last-activity time.
 * SpawnTrain first seeds per-workspace services from the composition's factories. It then builds
 * the train's tool list from the workspace seed plus the cached mind-level tools, wraps them for
 * approval when a manager is present, constructs and registers the train, and raises TrainSpawned
 * and CatalogChanged. CloseTrain and Dispose remove records, detach the stored handlers and
 * dispose the trains. Trains, Catalog and GetTrain read under the same lock, and every event is
 * raised outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.FileSystem;
using IF.Assistant.Abstractions.Memory;
using IF.Assistant.Core.Context;
using IF.Assistant.Core.Tools;
using IF.Assistant.Core.Tools.Mind;
using Microsoft.Extensions.Logging;
using IfAssistantAbstractions = IF.Assistant.Abstractions.AssistantMindOptions;

namespace IF.Assistant.Core.Mind;

/// <summary>
/// The user's coordinator process — the concrete implementation of
/// <see cref="IAssistantMind"/>. It owns a set of
/// <see cref="IAssistant"/> trains (spawned/closed at runtime) and exposes
/// the mind-level tools over its own trains (<see cref="ListTrainsTool"/>,
/// <see cref="SpawnTrainTool"/>, <see cref="CloseTrainTool"/>,
/// <see cref="SummarizeTrainTool"/>).
/// </summary>
public sealed class AssistantMind : IAssistantMind, IDisposable
{
    /// <summary>
    /// Guards _trains, the lazy _mindLevelTools cache and the _disposed flag as set in Dispose.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Records are kept in spawn order; CloseTrain finds them by train reference, GetTrain by id.
    /// </summary>
    private readonly List<TrainRecord> _trains = new();
    private readonly MindCompositionContext _composition;
    private readonly IfAssistantAbstractions _options;
    private readonly ILogger<AssistantMind> _logger;
    /// <summary>
    /// Workspace-keyed caches bounded by MaxResidentWorkspaceServices; entries are released only
    /// when the mind itself is disposed.
    /// </summary>
    private readonly WorkspaceServices<ContextPreservationManager> _contextPreservation;
    private readonly WorkspaceServices<IWorkspaceMemory> _workspaceMemory;

    // Monotonic train-id counter, incremented with Interlocked.Increment.
    private long _trainIdCounter;

    // Cached array of mind-level tools, built on the first MindLevelTools read.
    private IReadOnlyList<ITool>? _mindLevelTools;

    private bool _disposed;

    /// <summary>
    /// Constructs a mind for the given user from its composition context.
    /// </summary>
    public AssistantMind(
        string userId,
        MindCompositionContext composition,
        IfAssistantAbstractions? options = null,
        ILogger<AssistantMind>? logger = null)
    {
        // Whitespace-only ids such as "  " are rejected as well as null and empty.
        if (string.IsNullOrWhiteSpace(userId))
        {
            throw new ArgumentException("UserId must be non-empty.", nameof(userId));
        }
        UserId = userId;
        _composition = composition ?? throw new ArgumentNullException(nameof(composition));
        _options = options ?? new IfAssistantAbstractions();
        _logger = logger ?? NullLogger<AssistantMind>.Instance;
        // Both workspace caches share the same residency bound from the options.
        _contextPreservation = new WorkspaceServices<ContextPreservationManager>(
            _options.MaxResidentWorkspaceServices);
        _workspaceMemory = new WorkspaceServices<IWorkspaceMemory>(
            _options.MaxResidentWorkspaceServices);
    }

    /// <inheritdoc />
    public string UserId { get; }

    /// <inheritdoc />
    public IReadOnlyList<IAssistant> Trains
    {
        get
        {
            lock (_lock)
            {
                // Copying under the lock lets callers enumerate while other threads spawn or close
                // trains.
                return _trains.Select(r => r.Train).ToArray();
            }
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<TrainCatalogEntry> Catalog
    {
        get
        {
            lock (_lock)
            {
                // Each entry reads the train's state, display name and queue length at the moment
                // of the snapshot.
                return _trains.Select(r => BuildCatalogEntry(r)).ToArray();
            }
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<ITool> MindLevelTools
    {
        get
        {
            lock (_lock)
            {
                // Built once and reused, so every spawned train receives the same tool instances.
                if (_mindLevelTools is not null)
                {
                    return _mindLevelTools;
                }
                // Four train-management tools are always present; a shell directive adds four
                // more, giving four or eight tools.
                var list = new List<ITool>
                {
                    new ListTrainsTool(this),
                    new SummarizeTrainTool(this),
                    new SpawnTrainTool(this, _composition.WorkspaceManager),
                    new CloseTrainTool(this),
                };
                var directive = _composition.ShellDirective;
                if (directive is not null)
                {
                    list.Add(new FocusConversationTool(directive));
                    list.Add(new OpenConversationTool(directive));
                    list.Add(new ShowNotificationTool(directive));
                    list.Add(new SurfaceInlineTool(directive));
                }
                _mindLevelTools = list.ToArray();
                return _mindLevelTools;
            }
        }
    }

    /// <inheritdoc />
    public event EventHandler<TrainEventArgs>? TrainSpawned;

    /// <inheritdoc />
    public event EventHandler<TrainEventArgs>? TrainClosed;

    /// <inheritdoc />
    public event EventHandler? CatalogChanged;

    /// <inheritdoc />
    public IAssistant SpawnTrain(UnifiedWorkspace workspace)
    {
        if (workspace is null)
        {
            throw new ArgumentNullException(nameof(workspace));
        }
        ThrowIfDisposed();

        // Seed the workspace-scoped services BEFORE the train spawns so
        // the train receives the per-workspace ContextPreservationManager
        // and the workspace memory is resident before its first turn.
        ContextPreservationManager? cpm = null;
        if (_composition.ContextPreservationFactory is not null)
        {
            cpm = _contextPreservation.GetOrCreate(workspace, _composition.ContextPreservationFactory);
        }
        if (_composition.WorkspaceMemoryFactory is not null)
        {
            _workspaceMemory.GetOrCreate(workspace, _composition.WorkspaceMemoryFactory);
        }

        // Compose tools: per-workspace seed plus the mind-level tools so
        // the train's tool-call loop can request mind-level operations
        // (list / spawn / close / summarize).
        var composedTools = new List<ITool>(_composition.ToolsFactory?.Invoke(workspace)
            ?? _composition.DefaultTools);
        composedTools.AddRange(MindLevelTools);
        // Wrapping runs after the mind-level tools are appended, so those also go through approval
        // when a manager is configured.
        var composedToolsArray = ApplyApprovalWrapping(composedTools, _composition.ApprovalManager);

        // Options and backend follow the same rule: a per-workspace factory result, else the
        // shared default.
        var resolvedOptions = _composition.OptionsFactory?.Invoke(workspace)
            ?? _composition.DefaultOptions;
        var resolvedBackend = _composition.BackendFactory?.Invoke(workspace)
            ?? _composition.Backend;

        var logger = _composition.LoggerFactory.CreateLogger<Assistant>();
        var train = new Assistant(
            resolvedBackend,
            logger,
            resolvedOptions,
            composedToolsArray,
            _composition.CloudBrainClient,
            _composition.Cache,
            _composition.UsageTracker,
            _composition.UsageLimiter,
            _composition.UsageOptions,
            _composition.HatRack,
            _composition.ModelLadder,
            _composition.EnergyStateProvider,
            cpm,
            _composition.SkillRouter,
            _composition.SkillExecutor);
        // Identity and workspace scope are set before the train is registered or any event fires.
        train.UserId = UserId;
        train.SetScopedWorkspace(workspace);

        // The counter is atomic and never reset, so ids are not reused after a close. "d4" pads to
        // at least four digits: the first train is "train_0001", the 12345th "train_12345".
        var trainId = $"train_{Interlocked.Increment(ref _trainIdCounter):d4}";
        train.TrainId = trainId;

        // The record is captured by reference inside the bound-event closures
        // so the observer can update LastActivity on the very record later
        // snapshotted in the catalog.
        TrainRecord? record = null;
        // Takes the lock because BuildCatalogEntry reads LastActivity under the same lock.
        EventHandler<QueueStateChangedEventArgs> stateObserver = (_, _) =>
        {
            lock (_lock)
            {
                if (record is not null)
                {
                    record.LastActivity = DateTimeOffset.UtcNow;
                }
            }
            CatalogChanged?.Invoke(this, EventArgs.Empty);
        };
        EventHandler displayNameObserver = (_, _) =>
        {
            CatalogChanged?.Invoke(this, EventArgs.Empty);
        };

        // record is assigned before either handler is attached, so any queue-state event the
        // observer receives already finds its record.
        var newRecord = new TrainRecord(trainId, train, workspace, stateObserver, displayNameObserver, DateTimeOffset.UtcNow);
        record = newRecord;
        // Handlers attach before the record enters _trains; a change in that window still raises
        // CatalogChanged, though the train is not yet listed.
        train.QueueStateChanged += stateObserver;
        train.DisplayNameChanged += displayNameObserver;

        lock (_lock)
        {
            _trains.Add(newRecord);
        }

        // PostSpawn runs AFTER the train is registered so the hook
        // sees the train in Trains with its workspace services resident.
        _composition.PostSpawn?.Invoke(train, workspace);

        // CpmCount reports how many context-preservation managers are currently resident across
        // all workspaces.
        _logger.LogDebug(
            "AssistantMind '{UserId}': spawned train '{TrainId}' for workspace '{WorkspaceId}' (resident CPMs={CpmCount})",
            UserId, trainId, workspace.Id, _contextPreservation.Count);

        TrainSpawned?.Invoke(this, new TrainEventArgs(trainId, train, workspace));
        CatalogChanged?.Invoke(this, EventArgs.Empty);

        return train;
    }

    /// <inheritdoc />
    public void CloseTrain(IAssistant train)
    {
        if (train is null)
        {
            throw new ArgumentNullException(nameof(train));
        }

        TrainRecord? removed = null;
        // Matches by reference and removes the first hit. A train already closed or never spawned
        // here leaves removed null, so a repeated close is a silent no-op.
        lock (_lock)
        {
            for (var i = 0; i < _trains.Count; i++)
            {
                if (ReferenceEquals(_trains[i].Train, train))
                {
                    removed = _trains[i];
                    _trains.RemoveAt(i);
                    break;
                }
            }
        }

        if (removed is null)
        {
            return;
        }

        // The exact stored delegate instances must be used; a freshly built lambda would not
        // detach the original handlers.
        train.QueueStateChanged -= removed.StateObserver;
        train.DisplayNameChanged -= removed.DisplayNameObserver;

        // Closing a train does not release the workspace-scoped services;
        // they are released when the whole mind is disposed.
        (train as IDisposable)?.Dispose();

        _logger.LogDebug(
            "AssistantMind '{UserId}': closed train '{TrainId}' (workspace='{WorkspaceId}')",
            UserId, removed.TrainId, removed.Workspace.Id);

        TrainClosed?.Invoke(this, new TrainEventArgs(removed.TrainId, train, removed.Workspace));
        CatalogChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <inheritdoc />
    public IAssistant? GetTrain(string trainId)
    {
        // A null id throws, while an unknown id returns null. The comparison is ordinal and
        // case-sensitive, so "TRAIN_0001" does not match "train_0001".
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

    private TrainCatalogEntry BuildCatalogEntry(TrainRecord record)
    {
        // Reads live properties of the train, so values can change between two Catalog reads
        // without any event in between.
        return new TrainCatalogEntry
        {
            TrainId = record.TrainId,
            WorkspaceId = record.Workspace.Id,
            WorkspaceName = record.Workspace.Name,
            DisplayName = record.Train.DisplayName,
            Phase = record.Train.State,
            QueuedInputCount = record.Train.QueuedInputs.Count,
            // Opt-in fields default to null in the catalog.
            OpenTask = null,
            RollingSummary = null,
            LastActivity = record.LastActivity,
        };
    }

    /// <inheritdoc />
    public void Dispose()
    {
        TrainRecord[] snapshot;
        // Setting the flag and clearing the list under the lock makes a second Dispose return at
        // once; train disposal then happens outside the lock.
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            snapshot = _trains.ToArray();
            _trains.Clear();
        }

        // Handlers are detached before disposal so a disposing train cannot raise CatalogChanged
        // on this mind.
        foreach (var record in snapshot)
        {
            record.Train.QueueStateChanged -= record.StateObserver;
            record.Train.DisplayNameChanged -= record.DisplayNameObserver;
            (record.Train as IDisposable)?.Dispose();
        }

        // Workspace services outlive individual trains and are released only here.
        _contextPreservation.Dispose();
        _workspaceMemory.Dispose();
    }

    /// <summary>
    /// Returns the workspace's resident <see cref="IWorkspaceMemory"/>,
    /// creating it if needed, or null when no memory factory was supplied.
    /// </summary>
    internal IWorkspaceMemory? TryGetWorkspaceMemory(UnifiedWorkspace workspace)
    {
        // Shares the cache used by SpawnTrain, so the memory seeded at spawn is the instance
        // returned here.
        if (_composition.WorkspaceMemoryFactory is null)
        {
            return null;
        }
        return _workspaceMemory.GetOrCreate(workspace, _composition.WorkspaceMemoryFactory);
    }

    /// <summary>
    /// Returns the input list unchanged when there is no approval manager or no tools. Tools that
    /// are already ApprovalGuardedTool are kept as they are, so nothing gets wrapped twice.
    /// </summary>
    private static IReadOnlyList<ITool> ApplyApprovalWrapping(
        IReadOnlyList<ITool> tools,
        ToolApprovalManager? approval)
    {
        if (approval is null || tools.Count == 0)
        {
            return tools;
        }
        var wrapped = new List<ITool>(tools.Count);
        foreach (var tool in tools)
        {
            wrapped.Add(tool is ApprovalGuardedTool
                ? tool
                : new ApprovalGuardedTool(tool, approval, null));
        }
        return wrapped;
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(AssistantMind));
        }
    }

    /// <summary>
    /// Only LastActivity is mutable; the stored observers are kept so they can be unsubscribed
    /// later.
    /// </summary>
    private sealed record TrainRecord(
        string TrainId,
        IAssistant Train,
        UnifiedWorkspace Workspace,
        EventHandler<QueueStateChangedEventArgs> StateObserver,
        EventHandler DisplayNameObserver,
        DateTimeOffset SpawnedAt)
    {
        /// <summary>
        /// Starts at the spawn time, so a train with no queue activity reports when it was created.
        /// </summary>
        public DateTimeOffset LastActivity { get; set; } = SpawnedAt;
    }
}
