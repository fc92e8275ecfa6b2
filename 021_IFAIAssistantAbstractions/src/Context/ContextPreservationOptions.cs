namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// With the defaults, the summary may take up to 2000 of the 8000 history tokens, leaving 6000 for
/// the 12-message active window. No setter here checks that values are positive, or that
/// MaxSummaryTokens fits inside MaxTotalHistoryTokens.
/// </summary>
public class ContextPreservationOptions
{
    /// <summary>
    /// Whether to run PII sanitization on messages before summarisation.
    /// Default false.
    /// </summary>
    public bool SanitizePII { get; set; }

    /// <summary>
    /// Whether context preservation is enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Number of recent messages to always keep at full fidelity.
    /// These are the "active window" — discussion currently in play.
    /// </summary>
    public int ActiveWindowSize { get; set; } = 12;

    /// <summary>
    /// Maximum estimated tokens for the conversation summary within the prompt.
    /// </summary>
    public int MaxSummaryTokens { get; set; } = 2000;

    /// <summary>
    /// Total estimated token budget for history (summary + active window)
    /// as a hard ceiling. The system will fit as much as it can within this limit.
    /// </summary>
    public int MaxTotalHistoryTokens { get; set; } = 8000;

    /// <summary>
    /// Maximum context window size of the target model (tokens).
    /// </summary>
    public int ContextWindowTokens { get; set; } = 128_000;

    /// <summary>
    /// Tokens reserved for the model's response.
    /// </summary>
    public int ReserveTokens { get; set; } = 4096;

    /// <summary>
    /// Number of messages between epoch boundaries. After this many cumulative
    /// messages, the conversation summary is checkpointed.
    /// </summary>
    public int SummaryEpochSize { get; set; } = 20;
}
