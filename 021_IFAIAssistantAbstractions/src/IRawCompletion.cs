namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Sends a raw prompt to the configured provider and returns the plain-text
/// response. Intended for host-side infrastructure (e.g. screenshot caption
/// pipeline), not conversational flows — does not participate in chat history,
/// does not trigger tool calling, does not include the assistant system prompt.
/// </summary>
public interface IRawCompletion
{
	/// <summary>
	/// Returns the provider's plain-text answer to <paramref name="prompt"/>.
	/// </summary>
	/// <param name="prompt">User prompt text.</param>
	/// <param name="systemPromptOverride">Optional system-prompt override. Pass <c>null</c> (default) to use the provider's configured system prompt.</param>
	/// <param name="tools">Reserved for future tool-calling support in image-capable paths; currently ignored.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	Task<string> CompleteAsync(
		string prompt,
		string? systemPromptOverride = null,
		IReadOnlyList<ITool>? tools = null,
		CancellationToken cancellationToken = default);
}
