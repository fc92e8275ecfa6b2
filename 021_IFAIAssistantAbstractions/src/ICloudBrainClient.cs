namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Contract for cloud-based AI communication.
/// Supports REST, streaming, and SignalR communication modes.
/// </summary>
public interface ICloudBrainClient
{
	/// <summary>
	/// Sends a request to the cloud brain via configured protocol (SignalR / REST).
	/// </summary>
	/// <param name="request">Prompt + history + system prompt.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Parsed response text on success.</returns>
	Task<AssistantResponse> SendAsync(CloudBrainRequest request, CancellationToken cancellationToken = default);

	/// <summary>
	/// Sends a request to the cloud brain with streaming responses (SSE).
	/// </summary>
	/// <remarks>Streaming forces the SSE transport; SignalR does not currently expose a streaming hub contract.</remarks>
	/// <param name="request">Prompt + history + system prompt.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Async enumerable of token strings.</returns>
	IAsyncEnumerable<string> SendStreamingAsync(CloudBrainRequest request, CancellationToken cancellationToken = default);

	/// <summary>
	/// Returns true when the client has sufficient configuration to send requests.
	/// </summary>
	bool IsAvailable { get; }
}
