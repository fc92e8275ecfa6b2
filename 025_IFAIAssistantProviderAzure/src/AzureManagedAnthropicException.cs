/*
 * Carries failure details from an HTTP call: an optional status code and error type, plus a flag
 * marking some statuses as retryable.
 */
using System;
using System.Net;

namespace IF.AI.Assistant.Provider.Azure;

public sealed class AzureManagedAnthropicException : Exception
{
    /// <summary>
    /// Null when built by the message-only constructors.
    /// </summary>
    public HttpStatusCode? StatusCode { get; }
    public string? ErrorType { get; }

    public AzureManagedAnthropicException(string message) : base(message) { }
    public AzureManagedAnthropicException(string message, Exception innerException) : base(message, innerException) { }

    public AzureManagedAnthropicException(string message, HttpStatusCode statusCode) : base(message)
    {
        StatusCode = statusCode;
    }

    public AzureManagedAnthropicException(string message, HttpStatusCode statusCode, string errorType) : base(message)
    {
        StatusCode = statusCode;
        ErrorType = errorType;
    }

    /// <summary>
    /// True only for 429, 503, 504 and 408; a null or any other status gives false.
    /// </summary>
    public bool IsRetryable => StatusCode is HttpStatusCode.TooManyRequests
        or HttpStatusCode.ServiceUnavailable
        or HttpStatusCode.GatewayTimeout
        or HttpStatusCode.RequestTimeout;
}
