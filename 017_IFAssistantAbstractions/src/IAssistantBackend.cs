namespace IF.Assistant.Abstractions;

/// <summary>
/// Backend LLM interface for ProcessAsync and ProcessStreamingAsync.
/// The assistant owns history and tools, passes them to the backend on each call.
/// </summary>
public interface IAssistantBackend
{
    /// <summary>
    /// Every call receives the full history, system prompt and tool list, since the assistant owns
    /// them. A backend therefore needs no state from an earlier call to rebuild the conversation.
    /// systemPrompt has no param doc but is required on all four methods.
    /// </summary>
    public event EventHandler<ToolExecutingEventArgs>? ToolExecuting;

    /// <summary>
    /// IAssistant has the same event pair, so an assistant can forward backend tool events to its
    /// own subscribers.
    /// </summary>
    public event EventHandler<ToolExecutedEventArgs>? ToolExecuted;

    /// <summary>
    /// Processes a message and returns the response.
    /// </summary>
    /// <param name="prompt">The user's input text.</param>
    /// <param name="history">Conversation history to include for context.</param>
    /// <param name="tools">Tools the model can call.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    public Task<AssistantResponse> ProcessAsync(string prompt, IReadOnlyList<ChatMessage> history, string systemPrompt, IReadOnlyList<ITool> tools, CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes multimodal content parts and returns the response.
    /// </summary>
    /// <param name="contentParts">Text and image content parts from user.</param>
    public Task<AssistantResponse> ProcessAsync(IEnumerable<ContentPart> contentParts, IReadOnlyList<ChatMessage> history, string systemPrompt, IReadOnlyList<ITool> tools, CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes a message and streams the response chunks.
    /// </summary>
    /// <param name="prompt">The user's input text.</param>
    /// <param name="history">Conversation history to include for context.</param>
    /// <param name="tools">Tools the model can call.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>An async enumerable of text chunks from the assistant.</returns>
    public IAsyncEnumerable<string> ProcessStreamingAsync(
        string prompt,
        IReadOnlyList<ChatMessage> history,
        string systemPrompt,
        IReadOnlyList<ITool> tools,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes multimodal content parts and streams the response chunks.
    /// </summary>
    /// <param name="contentParts">Text and image content parts from user.</param>
    /// <returns>An async enumerable of text chunks from the assistant.</returns>
    public IAsyncEnumerable<string> ProcessStreamingAsync(
        IEnumerable<ContentPart> contentParts,
        IReadOnlyList<ChatMessage> history,
        string systemPrompt,
        IReadOnlyList<ITool> tools,
        CancellationToken cancellationToken = default);
}
