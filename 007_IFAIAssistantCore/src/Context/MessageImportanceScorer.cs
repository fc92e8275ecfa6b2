using System;
using System.Text.RegularExpressions;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;

namespace IF.AI.Assistant.Core.Context;

/// <summary>
/// Default conversational importance scorer for chat messages.
/// Uses rule-based heuristics: recency (0.3), decision patterns (0.3),
/// correction patterns (0.2), code content (0.1), preference statements (0.1).
/// </summary>
public sealed class MessageImportanceScorer : IMessageImportanceScorer
{
    // Decision patterns: "I decided", "let's go with", "the plan is", "we agreed"
    private static readonly Regex DecisionPattern = new(
        @"\b(I decided|let'?s go with|the plan is|we agreed|we'?ll use|"
        + @"I('?ll| will) go with|decided to|going with|chosen|selected)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Correction patterns: "no, I meant", "actually", "wait", "correction:"
    private static readonly Regex CorrectionPattern = new(
        @"\b(no,? I meant|actually[,.]|wait[,.]|correction:|that'?s wrong|"
        + @"not .+, but|instead of .+, use|I misspoke|let me correct)",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Code content patterns: fenced code, inline code, class/function/method names
    private static readonly Regex CodePattern = new(
        @"```|`[^`]+`|\bclass\s+\w+|\bfunction\s+\w+|\bdef\s+\w+|\bpublic\s+\w+|\bprivate\s+\w+",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Preference patterns: "I prefer", "I like", "I want", "please always"
    private static readonly Regex PreferencePattern = new(
        @"\b(I prefer|I like|I want|please always|please never|"
        + @"don'?t .+ in the future)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <inheritdoc />
    public double Score(ChatMessage message, int recencyIndex, int totalMessages)
    {
        if (message is null) return 0.0;

        var content = message.Content;
        if (string.IsNullOrWhiteSpace(content)) return 0.0;

        double score = 0.0;

        // Recency signal (weight: 0.3) — most recent messages score higher
        if (totalMessages > 0)
        {
            // recencyIndex=0 is most recent, totalMessages-1 is the oldest
            double recencyNormalized = 1.0 - ((double)recencyIndex / totalMessages);
            // Example: recencyIndex 0 of 10 gives 1.0 × 0.3 = 0.3; index 9 gives 0.1 × 0.3 = 0.03.
            // The oldest message never reaches zero recency weight.
            score += recencyNormalized * 0.3;
        }

        // Signal-specific patterns (bonus weights)
        if (DecisionPattern.IsMatch(content)) score += 0.3;
        // Signals add together; a recent message matching every pattern scores up to 1.0 before
        // the clamp, e.g. 0.3 + 0.3 + 0.2 + 0.1 + 0.1.
        if (CorrectionPattern.IsMatch(content)) score += 0.2;
        if (CodePattern.IsMatch(content)) score += 0.1;
        if (PreferencePattern.IsMatch(content)) score += 0.1;

        // Clamp to [0.0, 1.0]
        return Math.Min(1.0, Math.Max(0.0, score));
    }
}
