namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// Folds older messages into a conversation summary.
/// </summary>
public interface IConversationSummarizer
{
	/// <summary>Updates the existing summary with the given messages.</summary>
	Task<ConversationSummary> UpdateSummaryAsync(
		ConversationSummary? existingSummary,
		IReadOnlyList<ChatMessage> messagesToSummarize,
		CancellationToken cancellationToken = default);
}
