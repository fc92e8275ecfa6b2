/*
 * Runs one conversation on top of an IAssistantBackend. BeginTurnAsync takes an exclusive turn
 * lock and captures the system prompt, the history (reshaped by the context preservation manager
 * when one is present) and the hat-adjusted tool list. The turn is then answered by a skill, the
 * Cloud Brain or the backend, and EndTurn releases the lock. A Turn object sits between the
 * backend's tool events and this class's events and frame sink for the length of one turn.
 * CompleteTurn appends the user and assistant messages, and a background task drains queued inputs
 * one turn at a time. Interrupt cancels the running turn through its linked token source.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Roles;
using IF.AI.Assistant.Abstractions.Streaming;
using IF.AI.Assistant.Core.Context;
using IF.AI.Assistant.Core.Mind;
using IF.AI.Assistant.Core.Roles.Hats;
using IF.AI.Assistant.Core.Tools;
using IF.AI.Assistant.Skills.Abstractions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core;

/// <summary>
/// The <see cref="IAssistant"/> a builder or a mind creates: one conversation ("train").
/// The backend runs the tool rounds itself and raises the tool events; this class composes the
/// system prompt (context stack, worn hat), picks the backend (model ladder), keeps history,
/// routes to a skill or the Cloud Brain when asked, and queues and cancels turns.
/// </summary>
public sealed class Assistant : IAssistant, IDisposable
{
    private readonly IAssistantBackend _backend;
    private readonly ILogger _logger;
    private readonly AssistantOptions _options;
    private readonly IReadOnlyList<ITool> _tools;
    private readonly ICloudBrainClient? _cloudBrainClient;
    private readonly IHatRack? _hatRack;
    private readonly IModelLadder? _modelLadder;
    private readonly ContextPreservationManager? _contextPreservation;
    private readonly ISkillRouter? _skillRouter;
    private readonly SkillExecutorFunc? _skillExecutor;
    private readonly ToolApprovalManager? _approvalManager;
    private readonly IToolResultAuditSink? _toolResultAuditSink;
    private readonly ContextStack _contextStack;
    /// <summary>
    /// Guarded by locking on the list itself; History hands out copies so readers never see a
    /// half-finished append.
    /// </summary>
    private readonly List<ChatMessage> _history = new();
    /// <summary>
    /// A message stays at the head until its own turn starts; BeginTurnAsync dequeues it, and a
    /// flush removes it before that.
    /// </summary>
    private readonly ConcurrentQueue<ChatMessage> _queue = new();
    /// <summary>
    /// Allows one turn at a time. It is held from BeginTurnAsync to EndTurn, including the whole
    /// time a caller enumerates a streamed turn.
    /// </summary>
    private readonly SemaphoreSlim _turnLock = new(1, 1);
    private WorkspaceContextPublisher? _publisher;
    /// <summary>
    /// Token source of the running turn, null between turns; Interrupt cancels it.
    /// </summary>
    private CancellationTokenSource? _currentTurn;
    /// <summary>
    /// Read at call time by RawCompletion through a lambda, so raw completions made during a
    /// frame-stream turn reach the same sink.
    /// </summary>
    private Action<AssistantStreamFrame>? _frameSink;
    /// <summary>
    /// 1 while a turn is in progress and 0 otherwise; read by State.
    /// </summary>
    private int _running;
    /// <summary>
    /// 1 while a drain task exists, so EnqueueInputAsync starts at most one of them.
    /// </summary>
    private int _draining;
    private string _displayName = "Assistant";

    public Assistant(
        IAssistantBackend backend,
        ILogger logger,
        AssistantOptions options,
        IReadOnlyList<ITool> tools,
        ICloudBrainClient? cloudBrainClient = null,
        IHatRack? hatRack = null,
        IModelLadder? modelLadder = null,
        ContextPreservationManager? contextPreservationManager = null,
        ISkillRouter? skillRouter = null,
        SkillExecutorFunc? skillExecutor = null,
        ToolApprovalManager? approvalManager = null,
        IToolResultAuditSink? toolResultAuditSink = null)
    {
        _backend = backend ?? throw new ArgumentNullException(nameof(backend));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _cloudBrainClient = cloudBrainClient;
        _hatRack = hatRack;
        _modelLadder = modelLadder;
        _contextPreservation = contextPreservationManager;
        _skillRouter = skillRouter;
        _skillExecutor = skillExecutor;
        _approvalManager = approvalManager;
        _toolResultAuditSink = toolResultAuditSink;
        // Must follow the assignment of _approvalManager and _toolResultAuditSink, because Wrap
        // reads both.
        _tools = Wrap(tools ?? Array.Empty<ITool>());
        // A null system prompt becomes an empty base prompt on the stack.
        _contextStack = new ContextStack(options.SystemPrompt ?? string.Empty, options.ContextOptions);
        // Lambdas are passed instead of values so RawCompletion sees the current backend, base
        // prompt and frame sink at each call.
        RawCompletion = new BackendRawCompletion(() => CurrentBackend, () => _contextStack.BasePrompt, options, null, () => _frameSink);
    }

    public IRawCompletion RawCompletion { get; }

    /// <summary>The workspace this train is bound to; tool output is redacted against it.</summary>
    public UnifiedWorkspace? ScopedWorkspace { get; private set; }

    /// <summary>Whether tools wrapped by this train strip the workspace root from their output.</summary>
    public bool RedactToolOutputPaths { get; set; } = true;

    /// <summary>The id the mind gave this train.</summary>
    public string? TrainId { get; set; }

    public string? ConversationId { get; private set; }

    public IReadOnlyList<ChatMessage> History
    {
        // Returns a copy taken under the lock, so callers can enumerate it while a turn appends.
        get { lock (_history) return _history.ToArray(); }
    }

    public IReadOnlyList<ChatMessage> QueuedInputs => _queue.ToArray();

    /// <summary>
    /// Running wins over everything else: while a turn runs with two messages waiting, State is
    /// Running, not Queuing.
    /// </summary>
    public AssistantState State =>
        Volatile.Read(ref _running) == 1 ? AssistantState.Running
        : _queue.IsEmpty ? AssistantState.Idle : AssistantState.Queuing;

    public string DisplayName
    {
        get => _displayName;
        set
        {
            // Ordinal comparison: setting the same name again raises no event, but a change only
            // in letter case does.
            if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
            _displayName = value;
            DisplayNameChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The registered tools with the worn hat applied: its disabled tools removed, its own tools
    /// added behind the same approval, audit and redaction wrappers.
    /// </summary>
    public IReadOnlyList<ITool> Tools
    {
        get
        {
            var hat = _hatRack?.CurrentHat;
            IReadOnlyList<ITool> tools = _tools;
            if (hat is not null)
            {
                // Hat tool names are matched case-insensitively, so a disabled "ReadFile" also
                // removes "readfile".
                var disabled = new HashSet<string>(hat.DisabledTools, StringComparer.OrdinalIgnoreCase);
                // The hat's extra tools are wrapped again on every read of this property, and each
                // turn reads it once.
                var extra = Wrap(hat.AdditionalTools);
                tools = _tools.Where(t => !disabled.Contains(t.Name)).Concat(extra).ToList();
            }
            return PathRedactingTool.WrapAll(tools, ScopedWorkspace, RedactToolOutputPaths);
        }
    }

    /// <summary>
    /// Lays the approval and audit wrappers on tools that have none yet; a mind's train gets its
    /// tools already wrapped, and a second layer would ask for approval twice.
    /// </summary>
    private IReadOnlyList<ITool> Wrap(IEnumerable<ITool> tools) =>
        tools.Select(t => t is PathRedactingTool or ApprovalGuardedTool or AuditedTool
            ? t
            : AssistantMind.ApplyToolWrapping(new[] { t }, _approvalManager, _toolResultAuditSink)[0]).ToList();

    public event EventHandler? DisplayNameChanged;
    public event EventHandler<QueueStateChangedEventArgs>? QueueStateChanged;
    public event EventHandler<ToolExecutingEventArgs>? ToolExecuting;
    public event EventHandler<ToolExecutedEventArgs>? ToolExecuted;

    /// <summary>The ladder's chat (Local) tier serves the conversation; without a ladder, or with that tier empty, the backend given.</summary>
    private IAssistantBackend CurrentBackend =>
        _modelLadder is not null && _modelLadder.TryGetBackend(OperationTier.Local, out var b, out _) && b is not null ? b : _backend;

    public void SetScopedWorkspace(UnifiedWorkspace workspace)
    {
        ScopedWorkspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
        // An unnamed workspace leaves the current display name as it is.
        if (!string.IsNullOrEmpty(workspace.Name)) DisplayName = workspace.Name;
    }

    /// <summary>Keeps the publisher for this train's lifetime, replacing (and disposing) an earlier one.</summary>
    public void AttachWorkspaceContextPublisher(WorkspaceContextPublisher publisher)
    {
        // The swap is atomic, so with concurrent callers each one disposes exactly the publisher
        // it replaced.
        var old = Interlocked.Exchange(ref _publisher, publisher ?? throw new ArgumentNullException(nameof(publisher)));
        old?.Dispose();
    }

    /// <summary>Replaces the keyed block on the context stack; workspace state is environmental context.</summary>
    public void PushWorkspaceContext(string key, string content) =>
        _contextStack.Push(key, content, ContextCategory.Environmental);

    public IContextScope WithContext(string context) => new ContextScope(this, _contextStack, context, null);

    public IContextScope WithContext(string key, string context) => new ContextScope(this, _contextStack, context, key);

    public void ClearContexts() => _contextStack.Clear();

    /// <summary>
    /// All public Process methods end in RunTurnAsync or StreamTurnAsync, so every path uses the
    /// context stack and the queue lock.
    /// </summary>
    public Task<AssistantResponse> ProcessAsync(string prompt, CancellationToken cancellationToken = default) =>
        ProcessWithContextStackAsync(prompt, cancellationToken);

    public Task<AssistantResponse> ProcessAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default) =>
        ProcessWithContextStackAsync(contentParts, cancellationToken);

    public IAsyncEnumerable<string> ProcessStreamingAsync(string prompt, CancellationToken cancellationToken = default) =>
        ProcessStreamingWithContextStackAsync(prompt, cancellationToken);

    /// <summary>
    /// Only the text parts feed routing; the full parts go to the backend and are stored in
    /// history.
    /// </summary>
    public IAsyncEnumerable<string> ProcessStreamingAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default) =>
        StreamTurnAsync(TextOf(contentParts), contentParts.ToList(), null, cancellationToken);

    /// <summary>
    /// A null prompt throws here, before any lock is taken.
    /// </summary>
    public Task<AssistantResponse> ProcessWithContextStackAsync(string prompt, CancellationToken cancellationToken = default) =>
        RunTurnAsync(prompt ?? throw new ArgumentNullException(nameof(prompt)), null, cancellationToken);

    public Task<AssistantResponse> ProcessWithContextStackAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default) =>
        RunTurnAsync(TextOf(contentParts), contentParts.ToList(), cancellationToken);

    /// <summary>
    /// The null check runs when this method is called, not on the first MoveNext, because it
    /// happens while the argument to the iterator is evaluated.
    /// </summary>
    public IAsyncEnumerable<string> ProcessStreamingWithContextStackAsync(string prompt, CancellationToken cancellationToken = default) =>
        StreamTurnAsync(prompt ?? throw new ArgumentNullException(nameof(prompt)), null, null, cancellationToken);

    /// <summary>
    /// Streams the turn as frames: text is bundled up to each tool start (PreToolText), each tool
    /// is framed by ToolStarted/ToolCompleted, and the text after the last tool is PostToolText.
    /// </summary>
    public async IAsyncEnumerable<AssistantStreamFrame> ProcessStreamingFramesAsync(
        string prompt,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The Turn pushes tool and input-size frames into this queue through the sink while the
        // backend streams. Before each new chunk is appended they are drained, so the text that
        // came before a ToolStarted is released first. For example, chunks "A", "B", then a tool,
        // then "C" give PreToolText "AB", ToolStarted, ToolCompleted, and finally PostToolText
        // "C".
        var frames = new ConcurrentQueue<AssistantStreamFrame>();
        var text = new StringBuilder();
        await foreach (var chunk in StreamTurnAsync(prompt, null, frames.Enqueue, cancellationToken).ConfigureAwait(false))
        {
            foreach (var frame in Drain(frames, text)) yield return frame;
            text.Append(chunk);
        }
        foreach (var frame in Drain(frames, text)) yield return frame;
        // Frames with no text after them leave no PostToolText.
        if (text.Length > 0) yield return new PostToolText(text.ToString());
    }

    private static IEnumerable<AssistantStreamFrame> Drain(ConcurrentQueue<AssistantStreamFrame> frames, StringBuilder text)
    {
        while (frames.TryDequeue(out var frame))
        {
            if (frame is ToolStarted && text.Length > 0)
            {
                yield return new PreToolText(text.ToString());
                text.Clear();
            }
            yield return frame;
        }
    }

    private async Task<AssistantResponse> RunTurnAsync(string text, IReadOnlyList<ContentPart>? parts, CancellationToken cancellationToken, ChatMessage? queued = null)
    {
        // Only drain turns pass queued, so BeginTurnAsync can confirm that the message has not
        // been flushed.
        var turn = await BeginTurnAsync(text, null, cancellationToken, queued).ConfigureAwait(false);
        try
        {
            // A routed answer skips the backend entirely; otherwise the content-part overload is
            // used when parts were given.
            var response = await RouteAsync(text, turn).ConfigureAwait(false)
                ?? (parts is null
                    ? await turn.Backend.ProcessAsync(text, turn.History, turn.SystemPrompt, turn.Tools, ConversationId, turn.Token).ConfigureAwait(false)
                    : await turn.Backend.ProcessAsync(parts, turn.History, turn.SystemPrompt, turn.Tools, ConversationId, turn.Token).ConfigureAwait(false));
            // History changes only when a turn succeeds. A throwing route or backend leaves it as
            // it was, and the finally block still releases the lock.
            CompleteTurn(text, parts, response.Content, turn.Token);
            return response;
        }
        finally
        {
            EndTurn(turn);
        }
    }

    private async IAsyncEnumerable<string> StreamTurnAsync(
        string text,
        IReadOnlyList<ContentPart>? parts,
        Action<AssistantStreamFrame>? sink,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var turn = await BeginTurnAsync(text, sink, cancellationToken).ConfigureAwait(false);
        try
        {
            var routed = await RouteAsync(text, turn).ConfigureAwait(false);
            // A routed answer is sent as a single chunk, so streaming callers handle both cases
            // the same way.
            var stream = routed is not null ? new[] { routed.Content }.ToAsyncEnumerable()
                : parts is null ? turn.Backend.ProcessStreamingAsync(text, turn.History, turn.SystemPrompt, turn.Tools, ConversationId, turn.Token)
                : turn.Backend.ProcessStreamingAsync(parts, turn.History, turn.SystemPrompt, turn.Tools, ConversationId, turn.Token);
            var answer = new StringBuilder();
            // WithCancellation also hands the turn token to the enumerator, so an Interrupt stops
            // the enumeration.
            await foreach (var chunk in stream.WithCancellation(turn.Token).ConfigureAwait(false))
            {
                answer.Append(chunk);
                yield return chunk;
            }
            // Skipped when the caller stops enumerating early or the turn is cancelled; disposing
            // the enumerator still runs EndTurn.
            CompleteTurn(text, parts, answer.ToString(), turn.Token);
        }
        finally
        {
            EndTurn(turn);
        }
    }

    /// <summary>
    /// Waits for the previous turn, then fixes what this turn sends: backend, prompt, history and tools.
    /// A queued message stays listed until its turn starts, and does not run once it was flushed.
    /// </summary>
    private async Task<Turn> BeginTurnAsync(string text, Action<AssistantStreamFrame>? sink, CancellationToken cancellationToken, ChatMessage? queued = null)
    {
        // Cancelling the caller's token while waiting throws before any state changes, so no
        // release is needed.
        await _turnLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        // The turn goes ahead only if its message is still at the head; it is dequeued only then.
        // After InterruptAndFlush has cleared the queue, the peek fails, the lock is released
        // again and the OperationCanceledException is swallowed by DrainQueueAsync.
        if (queued is not null && !(_queue.TryPeek(out var head) && ReferenceEquals(head, queued) && _queue.TryDequeue(out _)))
        {
            _turnLock.Release();
            throw new OperationCanceledException("The queued input was flushed.");
        }
        // Linked, so either the caller's token or Interrupt cancels the backend call.
        var turn = new Turn(this, CurrentBackend, CancellationTokenSource.CreateLinkedTokenSource(cancellationToken), sink);
        _currentTurn = turn.Cts;
        _frameSink = sink;
        Volatile.Write(ref _running, 1);
        RaiseQueueStateChanged();
        // Assigned lazily on the first turn and kept until ClearHistory; RestoreHistory supplies
        // one directly.
        ConversationId ??= ConversationIds.NewId();

        var basePrompt = _contextStack.BasePrompt;
        var prompt = _contextStack.BuildFullPrompt();
        // The hat's prompt comes after everything on the context stack and is added only when it
        // is non-empty.
        if (_hatRack?.CurrentHat is { BehavioralPrompt: { Length: > 0 } hatPrompt })
        {
            prompt += "\n\n" + hatPrompt;
        }
        turn.SystemPrompt = prompt;
        var history = History;
        // The manager receives the base prompt's token estimate and the tokens added by context
        // and hat; for example, estimates of 100 and 160 give 100 and 60. Without a manager, or
        // when it returns null, the raw history is sent.
        turn.History = _contextPreservation?.PrepareHistory(
            history,
            TokenEstimator.EstimateTokens(basePrompt),
            TokenEstimator.EstimateTokens(prompt) - TokenEstimator.EstimateTokens(basePrompt)) ?? history;
        // Read once per turn, so a hat change during a turn takes effect on the next turn.
        turn.Tools = Tools;
        if (sink is not null)
        {
            // Only frame-stream turns get an input-size frame, because only they have a sink.
            InputSizeEstimator.EstimateAndMaybeEmit(text, _options, null, InputSizeSource.UserPrompt, null, sink);
        }
        // Subscribed for this turn only; EndTurn must remove exactly these handlers, otherwise a
        // later turn's tool events would also reach this Turn.
        turn.Backend.ToolExecuting += turn.OnExecuting;
        turn.Backend.ToolExecuted += turn.OnExecuted;
        return turn;
    }

    private void EndTurn(Turn turn)
    {
        turn.Backend.ToolExecuting -= turn.OnExecuting;
        turn.Backend.ToolExecuted -= turn.OnExecuted;
        // Cleared before the token source is disposed; an Interrupt that still catches the old
        // source meets ObjectDisposedException, which it ignores.
        _currentTurn = null;
        _frameSink = null;
        turn.Cts.Dispose();
        // Cleared before the lock is released, so a waiting turn that sets it to 1 is not
        // overwritten afterwards.
        Volatile.Write(ref _running, 0);
        _turnLock.Release();
        RaiseQueueStateChanged();
    }

    /// <summary>
    /// A prompt the skill router hands to an agent is answered by the skill executor; a prompt
    /// naming a Cloud Brain fallback trigger goes to the Cloud Brain. Null means the backend answers.
    /// A failing skill or Cloud Brain leaves the turn to the backend.
    /// </summary>
    private async Task<AssistantResponse?> RouteAsync(string text, Turn turn)
    {
        // Skill routing needs both the router and the executor and a prompt that is not blank;
        // otherwise only the Cloud Brain check applies.
        if (_skillRouter is not null && _skillExecutor is not null && !string.IsNullOrWhiteSpace(text))
        {
            var decision = await _skillRouter.RouteAsync(
                text,
                new SkillRoutingContext
                {
                    ActiveHatId = _hatRack?.CurrentHat?.Id,
                    PreferredSkillIds = (_hatRack?.CurrentHat as Hat)?.PreferredSkillIds ?? Array.Empty<string>(),
                },
                turn.Token).ConfigureAwait(false);
            // A decision that names neither an agent nor a workflow falls through to the Cloud
            // Brain check.
            if (decision.AgentId is not null || decision.RequiresWorkflow)
            {
                var result = await _skillExecutor(decision, turn.Token).ConfigureAwait(false);
                if (result.IsSuccess)
                {
                    return new AssistantResponse { Content = result.Output ?? string.Empty, Source = ResponseSource.Tool };
                }
                // After a failed skill the Cloud Brain check still runs, and the backend answers
                // only if it does not apply.
                _logger.LogWarning("Skill {SkillId} failed ({Error}); the backend answers instead", decision.SkillId, result.Error);
            }
        }

        // Triggers are matched as case-insensitive substrings; a trigger "research" matches
        // "Please RESEARCH this".
        if (_cloudBrainClient is { IsAvailable: true }
            && _options.FallbackTriggers.Any(t => text.Contains(t, StringComparison.OrdinalIgnoreCase)))
        {
            // Cancellation reaches the caller; any other failure is logged and the method returns
            // null.
            try
            {
                return await _cloudBrainClient.SendAsync(
                    new CloudBrainRequest { Prompt = text, History = turn.History, SystemPrompt = turn.SystemPrompt }, turn.Token).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(ex, "Cloud Brain fallback failed; the backend answers instead");
            }
        }
        return null;
    }

    private void CompleteTurn(string text, IReadOnlyList<ContentPart>? parts, string? answer, CancellationToken cancellationToken)
    {
        IReadOnlyList<ChatMessage> snapshot;
        lock (_history)
        {
            // Content parts, when present, are kept on the stored user message next to the joined
            // text.
            _history.Add(parts is null ? ChatMessage.User(text) : new ChatMessage { Role = ChatRole.User, Content = text, ContentParts = parts });
            _history.Add(ChatMessage.Assistant(answer ?? string.Empty));
            // The preservation manager summarizes by index into the full history, so only a train
            // without one is trimmed to MaxHistoryMessages (0 = unlimited).
            if (_contextPreservation is null && _options.MaxHistoryMessages > 0 && _history.Count > _options.MaxHistoryMessages)
            {
                // Drops the oldest messages; for example, a limit of 20 with 22 stored removes the
                // first 2.
                _history.RemoveRange(0, _history.Count - _options.MaxHistoryMessages);
            }
            snapshot = _history.ToArray();
        }
        // Called outside the lock with a copy, so the manager cannot block other readers of the
        // history.
        _contextPreservation?.OnTurnCompleted(snapshot, cancellationToken);
    }

    public void ClearHistory()
    {
        lock (_history) _history.Clear();
        // The next turn then gets a fresh conversation id.
        ConversationId = null;
        _contextPreservation?.Reset();
    }

    public void RestoreHistory(IEnumerable<ChatMessage> messages, string conversationId)
    {
        lock (_history)
        {
            _history.Clear();
            _history.AddRange(messages);
        }
        // Later turns reuse the restored id instead of creating one.
        ConversationId = conversationId;
        _contextPreservation?.Reset();
    }

    public bool UndoLast()
    {
        lock (_history)
        {
            if (_history.Count == 0) return false;
            // Removes a trailing assistant message, then a trailing user message, so one call
            // takes back one exchange. It returns true whenever the history was not empty, even
            // when the last message has neither role and nothing is removed.
            if (_history[^1].Role == ChatRole.Assistant) _history.RemoveAt(_history.Count - 1);
            if (_history.Count > 0 && _history[^1].Role == ChatRole.User) _history.RemoveAt(_history.Count - 1);
            return true;
        }
    }

    /// <summary>
    /// Queues the message and returns its id at once; queued messages run one after another,
    /// each after the turn before it, against the history as it is then.
    /// </summary>
    public Task<string> EnqueueInputAsync(ChatMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(message);
        _queue.Enqueue(message);
        RaiseQueueStateChanged();
        // Only the caller that flips the flag from 0 to 1 starts a drain task; the others rely on
        // that task picking up their message.
        if (Interlocked.CompareExchange(ref _draining, 1, 0) == 0)
        {
            _ = Task.Run(DrainQueueAsync, CancellationToken.None);
        }
        // The returned id is a new GUID in N format and is not stored with the message.
        return Task.FromResult(Guid.NewGuid().ToString("N"));
    }

    private async Task DrainQueueAsync()
    {
        do
        {
            // Peeks instead of dequeuing: BeginTurnAsync removes the message only once its turn
            // holds the lock.
            while (_queue.TryPeek(out var message))
            {
                try
                {
                    var parts = message.ContentParts is { Count: > 0 } p ? p : null;
                    // A message with content parts is sent as parts, with its text taken from
                    // them. CancellationToken.None leaves Interrupt as the only way to cancel a
                    // queued turn.
                    await RunTurnAsync(parts is null ? message.Content : TextOf(parts), parts, CancellationToken.None, message).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Interrupted or flushed.
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Queued input failed");
                }
            }
            // The flag is cleared and the queue checked again, because a message enqueued while
            // the flag was still 1 started no task; the loop reclaims the flag and drains that
            // message.
            Volatile.Write(ref _draining, 0);
        }
        while (!_queue.IsEmpty && Interlocked.CompareExchange(ref _draining, 1, 0) == 0);
    }

    public void Interrupt(InterruptReason reason, string? detail = null)
    {
        _logger.LogInformation("Interrupted ({Reason}): {Detail}", reason, detail);
        try
        {
            // ObjectDisposedException arises when EndTurn disposes the source between the read and
            // the Cancel.
            _currentTurn?.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // The turn ended in the meantime.
        }
    }

    public void InterruptAndFlush(InterruptReason reason, string? detail = null)
    {
        // The queue is cleared before cancelling so the drain loop finds nothing to start once the
        // interrupted turn ends.
        _queue.Clear();
        Interrupt(reason, detail);
        RaiseQueueStateChanged();
    }

    /// <summary>Interrupts, flushes, and returns once the interrupted turn has ended.</summary>
    public async Task InterruptAndFlushAsync(InterruptReason reason, string? detail = null)
    {
        InterruptAndFlush(reason, detail);
        // Taking the lock shows that the interrupted turn's EndTurn has run; it is released at
        // once for the next turn.
        await _turnLock.WaitAsync().ConfigureAwait(false);
        _turnLock.Release();
    }

    public void Dispose()
    {
        // Clears waiting inputs, cancels the running turn and disposes the publisher; the swap to
        // null keeps the publisher from being disposed twice.
        _queue.Clear();
        Interrupt(InterruptReason.SystemCancel, "disposed");
        Interlocked.Exchange(ref _publisher, null)?.Dispose();
    }

    private void RaiseQueueStateChanged() =>
        QueueStateChanged?.Invoke(this, new QueueStateChangedEventArgs());

    /// <summary>
    /// Only text parts count, joined with newlines: text "a", an image, then text "b" give "a\nb".
    /// </summary>
    private static string TextOf(IEnumerable<ContentPart> parts) =>
        string.Join("\n", (parts ?? throw new ArgumentNullException(nameof(parts))).OfType<TextContent>().Select(p => p.Text));

    /// <summary>
    /// Any serialization failure gives "{}", so framing a tool call never throws because of odd
    /// parameters.
    /// </summary>
    private static string ToJson(object? value)
    {
        try
        {
            return JsonSerializer.Serialize(value);
        }
        catch (Exception)
        {
            return "{}";
        }
    }

    /// <summary>
    /// One turn's state. Forwards the backend's tool events as this train's own, frames them for
    /// a frame stream, and ends the turn when an approval was denied with a stop request.
    /// </summary>
    private sealed class Turn
    {
        private readonly Assistant _owner;
        private readonly Action<AssistantStreamFrame>? _sink;
        /// <summary>
        /// Calls that have started and not yet completed, kept in start order for pairing in
        /// OnExecuted.
        /// </summary>
        private readonly List<(string Name, string CallId, string Arguments)> _open = new();
        /// <summary>
        /// Per-turn counter behind the call ids "call_1", "call_2", and so on.
        /// </summary>
        private int _calls;

        public Turn(Assistant owner, IAssistantBackend backend, CancellationTokenSource cts, Action<AssistantStreamFrame>? sink)
        {
            _owner = owner;
            Backend = backend;
            Cts = cts;
            _sink = sink;
        }

        public IAssistantBackend Backend { get; }
        public CancellationTokenSource Cts { get; }
        public CancellationToken Token => Cts.Token;
        public string SystemPrompt { get; set; } = string.Empty;
        public IReadOnlyList<ChatMessage> History { get; set; } = Array.Empty<ChatMessage>();
        public IReadOnlyList<ITool> Tools { get; set; } = Array.Empty<ITool>();

        public void OnExecuting(object? sender, ToolExecutingEventArgs e)
        {
            // The event is forwarded on every turn; frames are built only when a sink exists.
            _owner.ToolExecuting?.Invoke(_owner, e);
            if (_sink is null) return;
            var call = (e.ToolName, $"call_{Interlocked.Increment(ref _calls)}", ToJson(e.Parameters));
            lock (_open) _open.Add(call);
            _sink(new ToolStarted(call.ToolName, call.Item2, call.Item3));
        }

        public void OnExecuted(object? sender, ToolExecutedEventArgs e)
        {
            _owner.ToolExecuted?.Invoke(_owner, e);
            var result = e.Invocation.Result;
            // A denial with a stop request cancels the whole turn, including the backend's
            // remaining tool rounds; the event is still forwarded and framed first.
            if (result is not null && ApprovalGuardedTool.IsDenyAndStopFailure(result))
            {
                Cts.Cancel();
            }
            if (_sink is null) return;
            (string Name, string CallId, string Arguments) call;
            lock (_open)
            {
                // Pairs by tool name with the earliest open call, so two overlapping calls of one
                // tool complete in start order.
                var i = _open.FindIndex(c => c.Name == e.Invocation.ToolName);
                // A completion with no recorded start gets a fresh id and its own serialized
                // parameters.
                call = i >= 0 ? _open[i] : (e.Invocation.ToolName, $"call_{Interlocked.Increment(ref _calls)}", ToJson(e.Invocation.Parameters));
                if (i >= 0) _open.RemoveAt(i);
            }
            // On success the output is Value's string form, on failure the error text, and null
            // when there is no result.
            _sink(new ToolCompleted(call.Name, call.CallId, call.Arguments,
                result?.IsSuccess ?? false,
                result is null ? null : result.IsSuccess ? result.Value?.ToString() : result.Error,
                result?.Metadata));
        }
    }
}
