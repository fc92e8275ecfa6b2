using IF.Assistant.Abstractions.Context;
using IF.Assistant.Abstractions.FileSystem;
using IF.Assistant.Abstractions.Session;
using IF.Assistant.Abstractions.Streaming;

namespace IF.Assistant.Abstractions;

/// <summary>
/// Represents an AI assistant that processes user input and returns responses, using various extension data providing context.
/// </summary>
/// <remarks>
/// The primary interface for interacting with assistant implementations.
/// </remarks>
public interface IAssistant
{
    /// <summary>
    /// IAssistantBackend has the same event pair, and its calls receive the tool list. Subscribe
    /// here to observe tool calls for this assistant.
    /// </summary>
    public event EventHandler<ToolExecutingEventArgs>? ToolExecuting;

    public event EventHandler<ToolExecutedEventArgs>? ToolExecuted;

    /// <summary>
    /// Processes user prompt and returns the assistant's response.
    /// </summary>
    /// <param name="prompt">Text from user.</param>
    /// <returns>Rich response containing the reply and any tool interactions.</returns>
    public Task<AssistantResponse> ProcessAsync(string prompt, CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes multimodal content parts and returns the assistant's response.
    /// </summary>
    /// <param name="contentParts">Text and image content parts from user.</param>
    /// <returns>Rich response containing the reply and any tool interactions.</returns>
    public Task<AssistantResponse> ProcessAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes a prompt through the assistant and returns an async enumerable of response chunks.
    /// </summary>
    /// <param name="prompt">The user's text prompt.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>An async enumerable of text chunks from the assistant.</returns>
    public IAsyncEnumerable<string> ProcessStreamingAsync(string prompt, CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes multimodal content parts through the assistant and returns an async enumerable of response chunks.
    /// </summary>
    /// <param name="contentParts">Text and image content parts from user.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>An async enumerable of text chunks from the assistant.</returns>
    public IAsyncEnumerable<string> ProcessStreamingAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default);

    /// <summary>
    /// The active conversation history.
    /// </summary>
    public IReadOnlyList<ChatMessage> History { get; }

    /// <summary>
    /// Raw LLM completion without conversation history or session persistence.
    /// </summary>
    public IRawCompletion RawCompletion { get; }

    /// <summary>
    /// The tools currently registered with this assistant.
    /// </summary>
    public IReadOnlyList<ITool> Tools { get; }

    /// <summary>Clears the conversation history.</summary>
    public void ClearHistory();

    /// <summary>Restores the conversation history from the supplied messages.</summary>
    public void RestoreHistory(IEnumerable<ChatMessage> messages);

    /// <summary>
    /// Undoes the last user message and assistant turn from history.
    /// Returns true if something was undone.
    /// </summary>
    public bool UndoLast();

    /// <summary>
    /// Two overloads; the keyed form names the context so it can be told apart from others. Both
    /// hand back an IContextScope.
    /// </summary>
    public IF.Assistant.Abstractions.Context.IContextScope WithContext(string context);
    public IF.Assistant.Abstractions.Context.IContextScope WithContext(string key, string context);
    public void ClearContexts();

    /// <summary>
    /// Settable at run time; DisplayNameChanged lets listeners follow renames without polling.
    /// </summary>
    public string DisplayName { get; set; }
    public event EventHandler? DisplayNameChanged;

    public AssistantState State { get; }

    /// <summary>
    /// Read-only view; inputs are added through EnqueueInputAsync, and QueueStateChanged reports
    /// changes.
    /// </summary>
    public IReadOnlyList<ChatMessage> QueuedInputs { get; }
    public event EventHandler<QueueStateChangedEventArgs>? QueueStateChanged;
    public Task<string> EnqueueInputAsync(ChatMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// reason is required and detail optional; both interrupt forms take the same arguments.
    /// </summary>
    public void Interrupt(InterruptReason reason, string? detail = null);
    public void InterruptAndFlush(InterruptReason reason, string? detail = null);

    /// <summary>
    /// Processes a prompt through the assistant, yielding typed stream frames
    /// (pre-tool text, tool-started, tool-completed, post-tool text) as they happen.
    /// </summary>
    public IAsyncEnumerable<AssistantStreamFrame> ProcessStreamingFramesAsync(
        string prompt,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Core assistant functionality: prompt processing, streaming, history management, and undo.
/// </summary>
public interface IAssistantShell : IDisposable
{
    /// <summary>Event raised when the assistant starts processing.</summary>
    public event Action? OnProcessing;

    /// <summary>Event raised when the assistant has processed the input.</summary>
    public event Action<string>? OnProcessed;

    /// <summary>Event raised when an error occurs during processing.</summary>
    public event Action<string>? OnError;

    /// <summary>The last prompt that was successfully processed.</summary>
    public string LastPrompt { get; }

    /// <summary>
    /// The active conversation history.
    /// </summary>
    public IReadOnlyList<ChatMessage> History { get; }

    /// <summary>
    /// Direct await for a single prompt.
    /// </summary>
    public Task<string> ProcessAsync(
        string prompt,
        CancellationToken cancellationToken = default);

    /// <summary>Returns a response as streaming async enumerable.</summary>
    public IAsyncEnumerable<string> ProcessStreamingAsync(
        string prompt,
        CancellationToken cancellationToken = default);

    /// <summary>Clears the conversation history.</summary>
    public void ClearHistory();

    /// <summary>
    /// Ends the current session and begins a new one.
    /// </summary>
    /// <param name="ct">External cancellation for the operation.</param>
    public Task NewSessionAsync(CancellationToken ct = default);

    /// <summary>
    /// Undoes the last user message and assistant turn from history.
    /// Returns true if something was undone.
    /// </summary>
    public bool UndoLast();

    /// <summary>
    /// Restores conversation history from a previously persisted session.
    /// </summary>
    public Task<SessionRestoreResult> RestoreSessionAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Options are described for UI rendering, each typed by ConfigurationOptionType.
/// </summary>
public interface IConfigurableAdapter
{
    public IReadOnlyList<ConfigurationOption> GetConfigurationOptions();
}

/// <summary>
/// Backend that exposes a mutable max output tokens setting.
/// </summary>
public interface IConfigurableOutputBackend
{
    /// <summary>
    /// Nullable, so a backend can hold no explicit output limit.
    /// </summary>
    public int? MaxOutputTokens { get; set; }
}

/// <summary>
/// Base interface for backend-specific configuration.
/// Each adapter provides its own configuration options.
/// </summary>
public interface ILLMOptions
{
    /// <summary>
    /// Takes no arguments and returns nothing, so invalid settings can only be signalled by
    /// throwing.
    /// </summary>
    void Validate();
}

/// <summary>
/// ParameterType names the type ExecuteAsync expects. The object overload cannot check this at
/// compile time, so a wrong type surfaces only when run.
/// </summary>
public interface ITool
{
    public string Name { get; }
    public string Description { get; }
    public Type ParameterType { get; }
    public Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default);
}

/// <summary>
/// Tool that exposes its parameter schema.
/// </summary>
public interface IToolWithSchema : ITool
{
    /// <summary>
    /// The schema is a plain string; this interface fixes no format for it.
    /// </summary>
    string ParameterSchema { get; }
}

/// <summary>
/// The class and new() constraints let callers create a blank parameter object. Implementers still
/// need the inherited object overload of ExecuteAsync as well.
/// </summary>
public interface ITool<TParameters> : ITool
    where TParameters : class, new()
{
    Task<ToolResult> ExecuteAsync(TParameters parameters, CancellationToken cancellationToken = default);
}

/// <summary>
/// Tools that can describe their action for activity display.
/// </summary>
public interface IToolWithActionSummary : ITool
{
    /// <summary>
    /// Receives the result as well as the parameters, so the summary can reflect a failed call.
    /// </summary>
    Activity.AssistantAction GetActionSummary(object parameters, ToolResult result);
}

/// <summary>
/// Non-generic interface for tools that wrap a Delegate.
/// Adapters use this to extract parameter metadata from method-backed tools.
/// </summary>
public interface IInvocableTool : ITool
{
    /// <summary>
    /// Adapters read parameter metadata from this delegate, so its signature is what they describe.
    /// </summary>
    Delegate InvokeDelegate { get; }
}
