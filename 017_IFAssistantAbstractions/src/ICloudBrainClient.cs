namespace IF.Assistant.Abstractions;

/// <summary>
/// Client interface for calling CloudBrain inference API.
/// </summary>
public interface ICloudBrainClient
{
    /// <summary>
    /// Whether the CloudBrain service is available.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Sends a non-streaming request to CloudBrain and returns the response.
    /// </summary>
    /// <param name="request">The inference request containing prompt, persona, and configuration.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<AssistantResponse> SendAsync(CloudBrainRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a streaming request to CloudBrain and yields response chunks.
    /// </summary>
    /// <param name="request">The inference request containing prompt, persona, and configuration.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    IAsyncEnumerable<string> SendStreamingAsync(CloudBrainRequest request, CancellationToken cancellationToken = default);
}
