/*
 * Estimates the token count of an input text and sends one InputSizeEstimateFrame to the caller's
 * sink once that count reaches a warning threshold. A null sink, null options or empty text end
 * the call before any estimate is made.
 */
using System;
using IF.Assistant.Abstractions.Streaming;

namespace IF.Assistant.Core;

internal static class InputSizeEstimator
{
    public static void EstimateAndMaybeEmit(
        string text,
        AssistantOptions options,
        int? contextWindowTokens,
        InputSizeSource source,
        string toolName,
        Action<AssistantStreamFrame> sink)
    {
        if (sink == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        if (options == null)
        {
            return;
        }

        var estimatedTokens = TokenEstimator.EstimateTokens(text);

        int? ratioThreshold = null;
        if (contextWindowTokens.HasValue &&
            contextWindowTokens.Value > 0 &&
            options.InputSizeEstimateWarningThresholdRatio > 0 &&
            options.InputSizeEstimateWarningThresholdRatio < 1.0)
        {
            // The ratio threshold applies only for a positive window and a ratio strictly between
            // 0 and 1. For example, a 100000-token window at 0.8 gives 80000, with the cast
            // truncating any fraction.
            ratioThreshold = (int)(contextWindowTokens.Value * options.InputSizeEstimateWarningThresholdRatio);
        }

        var absoluteThreshold = options.InputSizeEstimateWarningThresholdTokens;
        // The smaller of the two thresholds wins: 80000 against an absolute 30000 gives 30000.
        var effectiveThreshold = ratioThreshold.HasValue
            ? Math.Min(ratioThreshold.Value, absoluteThreshold)
            : absoluteThreshold;

        // A zero or negative absolute setting turns the warning off.
        if (effectiveThreshold <= 0)
        {
            return;
        }

        if (estimatedTokens < effectiveThreshold)
        {
            return;
        }

        sink(new InputSizeEstimateFrame(
            estimatedTokens: estimatedTokens,
            thresholdTokens: effectiveThreshold,
            contextWindowTokens: contextWindowTokens,
            source: source,
            toolName: toolName));
    }
}
