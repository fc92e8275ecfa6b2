using System.Text.RegularExpressions;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Context;

namespace IF.Assistant.Core.Context;

/// <summary>
/// Composite heuristic scorer that ranks messages for eviction and retrieval candidate selection.
/// Factors: recency, decision language, correction language, code detection, user preference signals.
/// </summary>
public sealed class MessageImportanceScorer : IMessageImportanceScorer
{
    // Decision language patterns
    private static readonly Regex DecisionPattern = new(
        @"\b(I decided|let'?s go with|the plan is|we agreed|we'?ll use|I('?ll| will) go with|decided to|going with|chosen|selected)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Correction language patterns
    private static readonly Regex CorrectionPattern = new(
        @"\b(no,? I meant|actually[,.]|wait[,.]|correction:|that'?s wrong|not .+, but|instead of .+, use|I misspoke|let me correct)",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Code/tool usage patterns
    private static readonly Regex CodePattern = new(
        @"```|`[^`]+`|\bclass\s+\w+|\bfunction\s+\w+|\bdef\s+\w+|\bpublic\s+\w+|\bprivate\s+\w+",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // User preference signals
    private static readonly Regex PreferencePattern = new(
        @"\b(I prefer|I like|I want|please always|please never|don'?t .+ in the future)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <inheritdoc />
    public double Score(ChatMessage message, int recencyIndex, int totalMessages)
    {
        // Null or blank messages score 0, so they rank lowest and are evicted first.
        if (message == null) return 0.0;

        var content = message.Content;
        if (string.IsNullOrWhiteSpace(content)) return 0.0;

        double score = 0.0;

        // Factor 1: Recency (0.3 weight) — more recent = higher score
        if (totalMessages > 0)
        {
            // recencyIndex 0 is the most recent. Example: index 2 of 10 gives 0.8, contributing
            // 0.24; an index at or past the total gives 0 or less.
            var recencyScore = 1.0 - (double)recencyIndex / totalMessages;
            score += recencyScore * 0.3;
        }

        // Factor 2: Decision language (+0.3)
        if (DecisionPattern.IsMatch(content))
            score += 0.3;

        // Factor 3: Correction language (+0.2)
        if (CorrectionPattern.IsMatch(content))
            score += 0.2;

        // Factor 4: Code/tool usage (+0.1)
        if (CodePattern.IsMatch(content))
            score += 0.1;

        // Factor 5: User preference signals (+0.1)
        if (PreferencePattern.IsMatch(content))
            score += 0.1;

        // The bonuses can sum to 1.0 above the recency part, so the result is clamped to the range
        // 0 to 1.
        return Math.Min(1.0, Math.Max(0.0, score));
    }
}
