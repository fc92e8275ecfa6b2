using System;
using System.Linq;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Provides token estimation for LLM interactions.
/// </summary>
/// <remarks>
/// Uses a character-based ratio suitable for cloud API rate limit estimation.
/// For exact counts with local models, use the backend-specific tokenizer if available.
/// </remarks>
public static class TokenEstimator
{
	/// <summary>
	/// Average characters per token for cloud API estimation.
	/// 3.5 chars/token (conservative) avoids underestimation that triggers 429s.
	/// </summary>
	private const double AverageCharsPerToken = 3.5;

	/// <summary>
	/// Fixed token estimate for a PNG image. ~1600 tokens covers both cloud API and
	/// local vision models (most architectures produce ~256-1600 tokens per image).
	/// </summary>
	public const int ImageTokens = 1600;

	/// <summary>
	/// Estimates the number of tokens in a text string.
	/// </summary>
	/// <param name="text">The text to estimate.</param>
	/// <returns>Estimated token count.</returns>
	public static int EstimateTokens(string? text)
	{
		if (string.IsNullOrEmpty(text)) return 0;
		// Rounds up, so any nonempty text is at least one token: 7 characters give 2 and 8 give 3
		// (8 / 3.5 = 2.29).
		return (int)Math.Ceiling(text.Length / AverageCharsPerToken);
	}

	/// <summary>
	/// Estimates tokens for a chat message, accounting for image content parts.
	/// </summary>
	public static int EstimateTokens(ChatMessage? message)
	{
		if (message == null) return 0;
		// Each image adds a flat 1600 tokens whatever its size; two images with 35 characters of
		// text come to 3210.
		var imageCount = message.ContentParts?.Count(p => p is ImageContent) ?? 0;
		return EstimateTokens(message.Content) + imageCount * ImageTokens;
	}

	/// <summary>
	/// Estimates tokens for a prompt and response pair.
	/// </summary>
	/// <param name="prompt">The input prompt.</param>
	/// <param name="response">The response (may be null if not yet received).</param>
	/// <returns>Tuple of (inputTokens, outputTokens).</returns>
	public static (int inputTokens, int outputTokens) EstimateTokens(string? prompt, string? response)
	{
		// A missing response counts as zero output tokens.
		return (EstimateTokens(prompt), EstimateTokens(response));
	}

	/// <summary>
	/// Estimates the total tokens for a collection of strings.
	/// </summary>
	/// <param name="texts">The strings to estimate.</param>
	/// <returns>Total estimated token count.</returns>
	public static int EstimateTokens(params string?[] texts)
	{
		// The total is not checked for overflow, so extremely large input could wrap.
		int total = 0;
		foreach (var text in texts)
		{
			total += EstimateTokens(text);
		}
		return total;
	}
}
