using System.Text.RegularExpressions;

namespace IF.AI.Assistant.Abstractions;

/// <summary>The provider's content filter refused the request. Terminal: never retried.</summary>
public sealed class ContentFilterException : Exception
{
	public ContentFilterException(string message, int? statusCode = null, Exception? innerException = null)
		: base(message, innerException)
	{
		StatusCode = statusCode;
	}

	/// <summary>Gets the HTTP status of the refusal, when known.</summary>
	public int? StatusCode { get; }

	/// <summary>Gets a value indicating whether <paramref name="ex"/> or one of its inner exceptions is a content-filter refusal.</summary>
	public static bool IsContentFilterError(Exception? ex)
	{
		for (var current = ex; current != null; current = current.InnerException)
		{
			if (current is ContentFilterException ||
			    current.Message.Contains("content_filter", StringComparison.OrdinalIgnoreCase) ||
			    current.Message.Contains("content management policy", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>Converts a provider/HTTP failure into the user-visible content-filter exception.</summary>
	public static ContentFilterException FromHttpException(Exception ex)
	{
		if (ex is ContentFilterException filter) return filter;

		int? status = null;
		for (var current = ex; current != null && status is null; current = current.InnerException)
		{
			if (current is HttpRequestException { StatusCode: { } code })
			{
				status = (int)code;
			}
			else if (Regex.Match(current.Message, @"\b(?:Status:?|HTTP)\s*(\d{3})\b") is { Success: true } match)
			{
				status = int.Parse(match.Groups[1].Value);
			}
		}

		return new ContentFilterException(
			"The AI provider's content filter blocked this request. Please rephrase your message.", status, ex);
	}
}
