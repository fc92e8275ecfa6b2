using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Why a failed backend call failed, as far as retry policy is concerned. Callers act on
/// this, never on brittle string-matching of exception messages.
/// </summary>
public enum BackendFailureReason
{
	/// <summary>No classification could be made — no status and no recognisable error code.</summary>
	Unknown,

	/// <summary>The backend could not be reached (connection refused, DNS, reset). Transient.</summary>
	Unreachable,

	/// <summary>The backend reported overload (5xx) or a request timeout (408). Transient.</summary>
	Unavailable,

	/// <summary>The call timed out before completing.</summary>
	TimedOut,

	/// <summary>The backend rate-limited the call (429).</summary>
	RateLimited,

	/// <summary>The request itself was refused as malformed (4xx other than 401/403/408/429). Never retried.</summary>
	Rejected,

	/// <summary>Credentials were refused (401/403). Never retried.</summary>
	NotAuthorized,
}

/// <summary>
/// A failure inside the assistant/chat path that already carries its retry
/// classification, and is not worth classifying again.
/// </summary>
public class AssistantException : Exception
{
	/// <summary>Initialises a new instance of the <see cref="AssistantException"/> class.</summary>
	public AssistantException(string message)
		: base(message)
	{
	}

	/// <summary>Initialises a new instance of the <see cref="AssistantException"/> class wrapping an <paramref name="innerException"/>.</summary>
	public AssistantException(string message, Exception innerException)
		: base(message, innerException)
	{
	}

	/// <summary>
	/// Initialises an unclassified exception, classifying it from <paramref name="statusCode"/>
	/// and <paramref name="errorCode"/> instead of making every caller repeat the mapping.
	/// </summary>
	public AssistantException(string message, int? statusCode, string? errorCode, bool isTransient, Exception? innerException = null)
		: base(message, innerException)
	{
		StatusCode = statusCode;
		ErrorCode = errorCode;
		IsTransient = isTransient;
		// Reason is derived from the status and code, while IsTransient is taken as given, so the
		// two are set independently.
		Reason = ReasonFor(statusCode, errorCode);
	}

	/// <summary>
	/// Initialises a classified failure. Used by the sending and queueing layers, which
	/// already know why a call failed and how many times they tried.
	/// </summary>
	public AssistantException(string message, BackendFailureReason reason, int? statusCode, int attempts, TimeSpan? waitedFor, Exception? innerException = null)
		: base(message, innerException)
	{
		StatusCode = statusCode;
		Reason = reason;
		// Only Unreachable and Unavailable count as transient here; RateLimited and TimedOut do
		// not.
		IsTransient = reason is BackendFailureReason.Unreachable or BackendFailureReason.Unavailable;
		// Zero or negative counts are raised to 1, so Attempts never reports fewer than the one
		// try that failed.
		Attempts = attempts < 1 ? 1 : attempts;
		WaitedFor = waitedFor;
	}

	/// <summary>Gets how many times the call was attempted — 1 when nothing was retried.</summary>
	public int Attempts { get; } = 1;

	/// <summary>Gets the HTTP status of the failure, if any.</summary>
	public int? StatusCode { get; }

	/// <summary>Gets the provider's symbolic error code (e.g. <c>content_filter</c>, <c>rate_limited</c>), if any.</summary>
	public string? ErrorCode { get; }

	/// <summary>Gets a value indicating whether the failure is worth retrying.</summary>
	public bool IsTransient { get; }

	/// <summary>Gets the classified reason for the failure.</summary>
	public BackendFailureReason Reason { get; }

	/// <summary>Gets the time spent waiting before giving up, when the failure came from waiting — a rate-limit pause or a retry backoff.</summary>
	public TimeSpan? WaitedFor { get; }

	/// <summary>
	/// Classifies an HTTP failure into a <see cref="BackendFailureReason"/>.
	/// </summary>
	public static BackendFailureReason ReasonFor(int? statusCode, string? errorCode = null)
	{
		// The symbolic error code outranks the status: a 400 carrying content_filter is the
		// filter's rejection, not a malformed request.
		if (errorCode == "content_filter")
		{
			return BackendFailureReason.Rejected;
		}

		if (statusCode is { } status)
		{
			// Arm order matters: 429, 401/403 and 408 must come before the general 4xx range, or
			// they would fall into Rejected. Statuses outside 400–599, such as 302, give Unknown.
			return status switch
			{
				429 => BackendFailureReason.RateLimited,
				401 or 403 => BackendFailureReason.NotAuthorized,
				408 => BackendFailureReason.Unavailable,
				>= 500 and <= 599 => BackendFailureReason.Unavailable,
				>= 400 and <= 499 => BackendFailureReason.Rejected,
				_ => BackendFailureReason.Unknown,
			};
		}

		return BackendFailureReason.Unknown;
	}

	/// <summary>
	/// Converts a raw provider/HTTP failure into the user-visible exception, translating the
	/// provider's error codes into friendly language. Already-classified failures pass
	/// through untouched.
	/// </summary>
	public static AssistantException FromApiException(Exception ex)
	{
		// Already classified — do not re-process; the message is what the user sees.
		for (Exception? current = ex; current != null; current = current.InnerException)
		{
			// The whole inner chain is searched, so an AssistantException wrapped by another
			// exception is returned itself and the outer wrapper is dropped.
			if (current is AssistantException assistantException)
			{
				return assistantException;
			}
		}

		// Provider content filter: terminal refusal, never retried.
		if (ContentFilterException.IsContentFilterError(ex))
		{
			var filter = ContentFilterException.FromHttpException(ex);
			return new AssistantException(
				filter.Message,
				filter.StatusCode,
				"content_filter",
				isTransient: false,
				innerException: ex);
		}

		// Status and code come only from the message text; a message matching neither pattern
		// leaves a null status and an Unknown reason.
		string message = ex.Message;
		int? statusCode = null;
		string? errorCode = null;
		bool isTransient = false;

		// HTTP status is embedded as "HTTP {code} {reason}".
		if (message.StartsWith("HTTP ", StringComparison.OrdinalIgnoreCase))
		{
			// Searching from index 5 skips the "HTTP " prefix. For "HTTP 503 Service Unavailable"
			// the next space is at 8, so characters 5–7 give 503. spaceIndex must exceed 5 so that
			// at least one character lies between, and the code must be followed by a space to be
			// read.
			int spaceIndex = message.IndexOf(' ', 5);
			if (spaceIndex > 5)
			{
				if (int.TryParse(message.Substring(5, spaceIndex - 5), out int code))
				{
					statusCode = code;
				}
			}
		}

		// Symbolic codes (content_filter, rate_limited, ...) arrive as "code": "..." fields
		// inside the provider's JSON body, embedded in the exception message.
		if (message.AsSpan().Contains("error_code".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
		    message.AsSpan().Contains("\"code\":".AsSpan(), StringComparison.OrdinalIgnoreCase))
		{
			// Only the first "code" field in the message is taken. A captured content_filter makes
			// ReasonFor classify the result as Rejected whatever the status.
			var codeMatch = Regex.Match(message, "\"code\"\\s*:\\s*\"([^\"]+)\"");
			if (codeMatch.Success)
			{
				errorCode = codeMatch.Groups[1].Value;
			}
		}

		// Convert to user-friendly message.
		string userFriendlyMessage = statusCode switch
		{
			400 => "The request was invalid. Please try rephrasing your message.",
			401 => "Authentication failed. Please check your API configuration.",
			403 => "Access denied. You may not have permission for this operation.",
			404 => "The requested resource was not found.",
			429 => "Too many requests. Please wait a moment and try again.",
			500 => "The AI service encountered an internal error. Please try again.",
			502 => "The AI service is temporarily unavailable. Please try again.",
			503 => "The AI service is currently overloaded. Please try again in a moment.",
			504 => "The request timed out. Please try again.",
			_ => GetFriendlyMessageFromException(ex),
		};

		// Determine if error is transient (should retry).
		isTransient = statusCode is 429 or 500 or 502 or 503 or 504;

		// Statuses missing from the switch, such as 408, get the message-based text, and only 429
		// and the listed 5xx codes mark the failure transient.
		return new AssistantException(userFriendlyMessage, statusCode, errorCode, isTransient, ex);
	}

	/// <summary>
	/// Generates a friendly message from an arbitrary exception.
	/// </summary>
	private static string GetFriendlyMessageFromException(Exception ex)
	{
		string message = ex.Message;

		// Checks run in order, so a message mentioning both timeout and connection gets the
		// timeout text. A TaskCanceledException whose own token was not cancelled is how
		// HttpClient reports a timeout. A call that really was cancelled falls through to the
		// later checks.
		if (message.AsSpan().Contains("timeout".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
		    ex is TimeoutException ||
		    (ex is TaskCanceledException tce && !tce.CancellationToken.IsCancellationRequested))
		{
			return "The request timed out. Please try again.";
		}

		if (message.AsSpan().Contains("connection".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
		    ex is HttpRequestException)
		{
			return "Unable to connect to the AI service. Please check your internet connection.";
		}

		// Quota messages share the rate-limit text.
		if (message.AsSpan().Contains("rate limit".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
		    message.AsSpan().Contains("quota".AsSpan(), StringComparison.OrdinalIgnoreCase))
		{
			return "Rate limit exceeded. Please wait a moment and try again.";
		}

		if (message.AsSpan().Contains("overloaded".AsSpan(), StringComparison.OrdinalIgnoreCase) ||
		    message.AsSpan().Contains("capacity".AsSpan(), StringComparison.OrdinalIgnoreCase))
		{
			return "The AI service is currently busy. Please try again in a moment.";
		}

		return "An error occurred while processing your request. Please try again.";
	}
}
