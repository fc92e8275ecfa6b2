namespace IF.AI.Assistant.Abstractions;

/// <summary>Internal backend contract for AI provider delegation. Not public API.</summary>
public interface IAssistantBackend
{
	/// <summary>Processes a user prompt and returns a response with optional tool execution.</summary>
	Task<AssistantResponse> ProcessAsync(
		string prompt,
		IReadOnlyList<ChatMessage> history,
		string? systemPrompt,
		IReadOnlyList<ITool> tools,
		string? conversationId,
		CancellationToken cancellationToken = default);

	/// <summary>Processes multimodal content (text + images) and returns a response.</summary>
	Task<AssistantResponse> ProcessAsync(
		IEnumerable<ContentPart> contentParts,
		IReadOnlyList<ChatMessage> history,
		string? systemPrompt,
		IReadOnlyList<ITool> tools,
		string? conversationId,
		CancellationToken cancellationToken = default);

	/// <summary>Processes a prompt with streaming tokens.</summary>
	IAsyncEnumerable<string> ProcessStreamingAsync(
		string prompt,
		IReadOnlyList<ChatMessage> history,
		string? systemPrompt,
		IReadOnlyList<ITool> tools,
		string? conversationId,
		CancellationToken cancellationToken = default);

	/// <summary>Processes multimodal content with streaming tokens.</summary>
	/// <remarks>
	/// Required by the contract so the streaming-frames path can detect
	/// multimodal requests and route them through the multimodal stream
	/// rather than stringifying the parts.
	/// Implementations that do not have a native multimodal streaming path
	/// should fall back to a per-boundary non-streaming call and yield the
	/// assembled text as a single token, so the frames path stays
	/// unconditional.
	/// </remarks>
	IAsyncEnumerable<string> ProcessStreamingAsync(
		IEnumerable<ContentPart> contentParts,
		IReadOnlyList<ChatMessage> history,
		string? systemPrompt,
		IReadOnlyList<ITool> tools,
		string? conversationId,
		CancellationToken cancellationToken = default);

	/// <summary>Fires when a tool is about to execute.</summary>
	event EventHandler<ToolExecutingEventArgs>? ToolExecuting;

	/// <summary>Fires after a tool finishes executing.</summary>
	event EventHandler<ToolExecutedEventArgs>? ToolExecuted;
}
