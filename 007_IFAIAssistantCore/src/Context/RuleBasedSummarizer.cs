/*
 * Builds a ConversationSummary without calling the model; ConversationSummarizer uses it when the
 * model call fails or returns no recognised sections. It keeps the existing KeyFacts and appends
 * one attributed bullet for each decision, correction or preference phrase found in scrubbed user
 * and assistant messages. The narrative becomes a short snippet of a user message from the batch,
 * and prior constraints are carried over unchanged. The message and increment counters advance the
 * same way as on the model path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;

namespace IF.AI.Assistant.Core.Context;

/// <summary>
/// Rule-based summarization fallback when LLM-based summarization is unavailable.
/// Extracts decisions, corrections, and named entities using pattern matching.
/// </summary>
internal static class RuleBasedSummarizer
{
    // Patterns for extracting factual items from conversation
    private static readonly Regex DecisionPattern = new(
        @"(?:I decided|let'?s go with|we agreed|we'?ll use|going with|chosen|selected)\s+(.+?)(?:\.|$)",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Group 1 captures the text after the trigger phrase up to the first period or the end of the
    /// input. For example, "Actually, use port 8080." yields "- The user corrected: use port 8080".
    /// </summary>
    private static readonly Regex CorrectionPattern = new(
        @"(?:no,? I meant|actually[,.]|correction:|that'?s wrong)\s+(.+?)(?:\.|$)",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static readonly Regex PreferencePattern = new(
        @"(?:I prefer|I like|I want|please always|please never)\s+(.+?)(?:\.|$)",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Extracts summary from messages using rule-based patterns.
    /// </summary>
    public static ConversationSummary Summarize(
        ConversationSummary? existing,
        IReadOnlyList<ChatMessage> messages)
    {
        // Prior facts go first and new bullets are only appended after them, never merged with
        // them.
        var factsBuilder = new StringBuilder();

        // Preserve existing facts
        if (existing is not null && !string.IsNullOrWhiteSpace(existing.KeyFacts))
        {
            factsBuilder.AppendLine(existing.KeyFacts);
        }

        foreach (var msg in messages)
        {
            // System and tool messages are skipped, so only the two speakers named below produce
            // facts.
            if (msg.Role != ChatRole.User && msg.Role != ChatRole.Assistant) continue;

            // Scrubbing happens before matching, so captured fact text cannot carry a pattern that
            // ScrubSecrets removes.
            var content = ConversationSummarizer.ScrubSecrets(msg.Content);
            if (string.IsNullOrWhiteSpace(content)) continue;

            // Attribute to speaker
            var speaker = msg.Role == ChatRole.User ? "The user" : "The assistant";

            // Extract decisions
            foreach (Match match in DecisionPattern.Matches(content))
            {
                // Each match becomes its own bullet, so a single message can yield several facts
                // of the same kind.
                factsBuilder.AppendLine($"- {speaker} decided: {match.Groups[1].Value.Trim()}");
            }

            // Extract corrections
            foreach (Match match in CorrectionPattern.Matches(content))
            {
                factsBuilder.AppendLine($"- {speaker} corrected: {match.Groups[1].Value.Trim()}");
            }

            // Extract preferences
            foreach (Match match in PreferencePattern.Matches(content))
            {
                factsBuilder.AppendLine($"- {speaker} stated preference: {match.Groups[1].Value.Trim()}");
            }
        }

        // Build a minimal narrative from message content
        var narrative = existing?.Narrative ?? string.Empty;
        // If the batch holds no user message, the prior narrative, or an empty string, is kept as
        // it is.
        if (messages.Count > 0)
        {
            // FirstOrDefault takes the first user message in the batch's list order.
            var lastUserMsg = messages.FirstOrDefault(m => m.Role == ChatRole.User);
            if (lastUserMsg is not null)
            {
                var userContent = ConversationSummarizer.ScrubSecrets(lastUserMsg.Content) ?? string.Empty;
                // The snippet is capped at 100 characters plus "...", so a 250-character message
                // gives a 103-character snippet.
                var topicSnippet = userContent.Length > 100
                    ? userContent.Substring(0, 100) + "..."
                    : userContent;
                narrative = $"The conversation continued with topics including: {topicSnippet}";
            }
        }

        // When there is no prior summary, Constraints uses "None established.", the same wording
        // the system prompt asks the model to use.
        var result = new ConversationSummary
        {
            KeyFacts = factsBuilder.ToString().Trim(),
            Narrative = narrative,
            Constraints = existing?.Constraints ?? "None established.",
            MessageCount = (existing?.MessageCount ?? 0) + messages.Count,
            IncrementCount = (existing?.IncrementCount ?? 0) + 1,
            LastUpdated = DateTimeOffset.UtcNow
        };
        // The estimate is taken on the fully built result, so it covers the carried-over facts as
        // well as the new bullets.
        result.EstimatedTokens = TokenEstimator.EstimateTokens(result.ToPromptText());

        return result;
    }
}
