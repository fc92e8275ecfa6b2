namespace IF.Assistant.Abstractions;

/// <summary>
/// Direct LLM completion without conversation history or session persistence.
/// </summary>
public interface IRawCompletion
{
    /// <summary>
    /// Sends a prompt to the LLM and returns the text response.
    /// </summary>
    /// <param name="prompt">The user prompt to send.</param>
    /// <param name="systemPromptOverride">
    /// Optional system prompt override for this single call.
    /// </param>
    /// <param name="tools">
    /// Optional tools to make available to the model for function calling.
    /// </param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<string> CompleteAsync(
        string prompt,
        string? systemPromptOverride = null,
        IReadOnlyList<ITool>? tools = null,
        CancellationToken cancellationToken = default);
}
