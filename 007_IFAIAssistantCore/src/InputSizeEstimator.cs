using System;
using IF.AI.Assistant.Abstractions.Streaming;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Shared helper for the input-size pre-flight. Computes a token
/// estimate over a text blob and, when it exceeds the configured threshold,
/// fires an <see cref="InputSizeEstimateFrame"/> through the supplied sink.
/// Threshold resolution:
/// the more-restrictive of the absolute floor and (when context-window is known)
/// the ratio-derived ceiling. The helper is fire-and-forget — it never throws,
/// and a null sink is a no-op so call sites need not guard against it.
/// </summary>
internal static class InputSizeEstimator
{
	/// <summary>
	/// Estimate the token count of <paramref name="text"/> and emit a frame via <paramref name="sink"/>
	/// when the estimate crosses the configured threshold. No-op if the text is empty or the sink is null.
	/// </summary>
	public static void EstimateAndMaybeEmit(
		string text,
		AssistantOptions options,
		int? contextWindowTokens,
		InputSizeSource source,
		string toolName,
		Action<AssistantStreamFrame> sink)
	{
		if (sink == null) return;
		if (string.IsNullOrEmpty(text)) return;
		if (options == null) return;

		var estimated = TokenEstimator.EstimateTokens(text);

		// Compute the effective threshold: the lower of the absolute value and the ratio-derived one.
		int? ratioCeiling = null;
		// The ratio applies only with a positive context window and a ratio strictly between 0 and
		// 1; otherwise only the absolute threshold counts.
		if (contextWindowTokens is > 0
			&& options.InputSizeEstimateWarningThresholdRatio > 0.0
			&& options.InputSizeEstimateWarningThresholdRatio < 1.0)
		{
			// For example a 128000-token window at ratio 0.75 gives 96000; with an absolute
			// threshold of 50000 the effective threshold is 50000.
			ratioCeiling = (int)(contextWindowTokens.Value * options.InputSizeEstimateWarningThresholdRatio);
		}

		var absoluteThreshold = options.InputSizeEstimateWarningThresholdTokens;
		var threshold = ratioCeiling is int r ? Math.Min(r, absoluteThreshold) : absoluteThreshold;
		// A non-positive threshold turns the warning off.
		if (threshold <= 0) return;

		// The frame fires when the estimate is equal to or above the threshold.
		if (estimated < threshold) return;

		sink(new InputSizeEstimateFrame(estimated, threshold, contextWindowTokens, source, toolName));
	}
}
