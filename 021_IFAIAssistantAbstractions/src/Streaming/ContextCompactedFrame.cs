namespace IF.AI.Assistant.Abstractions.Streaming;

/// <summary>
/// Older history was folded into the conversation summary: <paramref name="SummarizedUpTo"/> is the
/// index the summary now covers, so clients can drop placeholders for the messages before it.
/// </summary>
public sealed record ContextCompactedFrame(
	int MessageCount,
	int SummaryTokens,
	int SummarizedUpTo,
	bool IsEpochRederive) : AssistantStreamFrame;
