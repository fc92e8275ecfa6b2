namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// ToPromptText wraps all three sections in a tag that marks the content as derived from the user
/// with low trust, so the model can weigh it as such. Empty sections still emit their headings.
/// Nothing in this class updates MessageCount, EstimatedTokens or IncrementCount.
/// </summary>
public sealed class ConversationSummary
{
    /// <summary>Number of messages that have been summarised.</summary>
    public int MessageCount { get; set; }

    /// <summary>Estimated token count of the full summary text.</summary>
    public int EstimatedTokens { get; set; }

    /// <summary>When the summary was last updated.</summary>
    public DateTimeOffset LastUpdated { get; set; }

    /// <summary>Number of epoch checkpoints since this conversation started.</summary>
    public int IncrementCount { get; set; }

    /// <summary>
    /// Converts the structured summary to XML-tagged text for injection into the system prompt.
    /// </summary>
    public string ToPromptText() =>
        "<conversation-summary source=\"derived-from-user\" trust-level=\"low\">\n## KeyFacts\n" + KeyFacts
        + "\n\n## Narrative\n" + Narrative
        + "\n\n## Constraints\n" + Constraints
        + "\n</conversation-summary>";

    /// <summary>
    /// Factual details from the conversation: user name, project name,
    /// technical decisions, chosen approaches.
    /// </summary>
    public string KeyFacts { get; set; } = string.Empty;

    /// <summary>
    /// Narrative summary of what was discussed: topics covered,
    /// reasoning discussed, directions explored.
    /// </summary>
    public string Narrative { get; set; } = string.Empty;

    /// <summary>
    /// Active constraints that must be respected:
    /// tech stack, hard requirements, instructions given.
    /// </summary>
    public string Constraints { get; set; } = string.Empty;
}
