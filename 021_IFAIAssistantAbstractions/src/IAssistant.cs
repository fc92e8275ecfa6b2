using IF.AI.Assistant.Abstractions.Context;
using IF.AI.Assistant.Abstractions.Streaming;

namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Silicon Intelligence - Pure Synthetic Consciousness interface.
/// This is the core interface for IF.Assistant, providing provider-agnostic AI capabilities.
/// </summary>
public interface IAssistant
{
	#region Core Processing

	/// <summary>
	/// Processes a user prompt and returns a response.
	/// Supports tool calling automatically via ChatCompletionAgent.
	/// </summary>
	/// <param name="prompt">User input text.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Assistant response with metadata.</returns>
	Task<AssistantResponse> ProcessAsync(string prompt, CancellationToken cancellationToken = default);

	/// <summary>
	/// Processes multimodal content (text + images) and returns response.
	/// </summary>
	/// <param name="contentParts">Content parts (text and/or images).</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Assistant response with metadata.</returns>
	Task<AssistantResponse> ProcessAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default);

	/// <summary>
	/// Processes user prompt with streaming responses (token-by-token).
	/// Falls back to non-streaming if provider doesn't support it.
	/// </summary>
	/// <param name="prompt">User input text.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Stream of response tokens.</returns>
	IAsyncEnumerable<string> ProcessStreamingAsync(string prompt, CancellationToken cancellationToken = default);

	/// <summary>
	/// Processes multimodal content with streaming responses.
	/// </summary>
	/// <param name="contentParts">Content parts (text and/or images).</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Stream of response tokens.</returns>
	IAsyncEnumerable<string> ProcessStreamingAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default);

	/// <summary>
	/// Processes a user prompt and yields stream frames (text or notification)
	/// in the order the backend emitted them. Hosts that need to render
	/// notifications inline (most clearly the API SSE route when the
	/// interject filter is on) consume this overload.
	/// </summary>
	/// <param name="prompt">User input text.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Ordered frames as produced by the backend.</returns>
	IAsyncEnumerable<AssistantStreamFrame> ProcessStreamingFramesAsync(
		string prompt,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Current conversation history.
	/// </summary>
	IReadOnlyList<ChatMessage> History { get; }

	/// <summary>
	/// Clears conversation history and starts a new session.
	/// </summary>
	void ClearHistory();

	/// <summary>
	/// Replace the in-memory <see cref="ChatMessage"/>
	/// buffer with the supplied list and stamp <see cref="ConversationId"/>
	/// with <paramref name="conversationId"/>. Used by the TUI restore
	/// prompt at session open to populate the in-memory buffer from the
	/// historian store. The supplied messages are taken as-is; the
	/// caller is responsible for projecting <see cref="ConversationMessage"/>
	/// rows into <see cref="ChatMessage"/> instances.
	/// </summary>
	/// <param name="messages">Ordered messages to install (oldest first).</param>
	/// <param name="conversationId">Conversation id this snapshot belongs to.</param>
	void RestoreHistory(IEnumerable<ChatMessage> messages, string conversationId);

	/// <summary>
	/// Removes the last user+assistant message pair from history.
	/// </summary>
	/// <returns>True if messages were removed; false if history was empty.</returns>
	bool UndoLast();

	/// <summary>
	/// The Gestalt's current conversation id. Stamped on every
	/// signal-side telemetry event upstream so the API consumer can correlate
	/// turns into a single conversation. Null when the Gestalt has not yet
	/// been assigned a conversation id (e.g. immediately after
	/// <see cref="ClearHistory"/>).
	/// </summary>
	string? ConversationId { get; }

	#endregion

	#region Context-Scoped Execution

	/// <summary>
	/// Creates a scoped execution context with additional runtime context.
	/// The context is temporary and isolated — parallel scopes don't interfere.
	/// API consumers use this to inject turn-specific context without creating many instances.
	/// </summary>
	/// <param name="context">Additional context to include in the system prompt for this scope.</param>
	/// <returns>An <see cref="IContextScope"/> that can execute prompts with the scoped context.</returns>
	IContextScope WithContext(string context);

	/// <summary>
	/// Creates a scoped execution context using a named provider with runtime context-in-prompt.
	/// Combines both systems: the provider's context is included in the system prompt,
	/// AND ambient runtime context is merged at the boundary via XmlContextProvider.
	/// </summary>
	/// <param name="key">Context provider key to register for this scope.</param>
	/// <param name="context">Runtime context to pass through to AmbientContext.</param>
	/// <returns>An <see cref="IContextScope"/> that can execute prompts with the keyed context.</returns>
	IContextScope WithContext(string key, string context);

	/// <summary>
	/// Clears all registered context providers and their user state.
	/// Call this when resetting for a new user session.
	/// </summary>
	void ClearContexts();

	#endregion

	#region Multi-Train GUI addressability

	/// <summary>
	/// User-visible name for this train. Defaults to the workspace name
	/// at construction; user may rename via API or by talking ("call this
	/// train X"). Mutable.
	/// </summary>
	string DisplayName { get; set; }

	/// <summary>
	/// Fires when <see cref="DisplayName"/> changes, so the host can
	/// update its sidebar.
	/// </summary>
	event EventHandler? DisplayNameChanged;

	#endregion

	#region Assistant Accessible Commands

	/// <summary>
	/// Current operating state.
	/// </summary>
	AssistantState State { get; }

	/// <summary>
	/// Queued inputs waiting to run. Empty when idle and nothing queued.
	/// </summary>
	IReadOnlyList<ChatMessage> QueuedInputs { get; }

	/// <summary>
	/// Fires whenever the assistant's state transitions or the queue
	/// changes.
	/// </summary>
	event EventHandler<QueueStateChangedEventArgs>? QueueStateChanged;

	/// <summary>
	/// Enqueue user input. Returns immediately; the queued prompt runs when
	/// the current operation completes. Messages are re-evaluated at
	/// dequeue against the live assistant state.
	/// </summary>
	Task<string> EnqueueInputAsync(ChatMessage message, CancellationToken cancellationToken = default);

	/// <summary>
	/// Interrupt the current operation with a reason. Does not flush
	/// the queue.
	/// </summary>
	void Interrupt(InterruptReason reason, string? detail = null);

	/// <summary>
	/// Interrupt and flush the queue.
	/// </summary>
	void InterruptAndFlush(InterruptReason reason, string? detail = null);

	/// <summary>
	/// Async variant of <see cref="InterruptAndFlush(InterruptReason, string)"/>.
	/// </summary>
	Task InterruptAndFlushAsync(InterruptReason reason, string? detail = null);

	#endregion

	/// <summary>Invokes the raw completion path (bypasses AgentFramework agent).</summary>
	IRawCompletion RawCompletion { get; }

	/// <summary>The tools registered on this assistant instance.</summary>
	IReadOnlyList<ITool> Tools { get; }

	/// <summary>Fires when a tool is about to execute.</summary>
	event EventHandler<ToolExecutingEventArgs>? ToolExecuting;

	/// <summary>Fires after a tool finishes executing.</summary>
	event EventHandler<ToolExecutedEventArgs>? ToolExecuted;
}
