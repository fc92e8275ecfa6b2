using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using IF.Assistant.Abstractions;
using Microsoft.Extensions.Logging;

namespace IF.Assistant.Core;

/// <summary>
/// HTTP client for Cloud Brain services.
/// </summary>
/// <remarks>
/// Acts as an optional tier boost layer via HTTP/SSE — opt-in configuration makes it safe
/// without explicit environment detection.
/// </remarks>
public sealed class CloudBrainClient : ICloudBrainClient, IDisposable
{
  /// <summary>
  /// Owned by this instance and released only in Dispose.
  /// </summary>
  private readonly HttpClient _httpClient;
  private readonly ILogger<CloudBrainClient> _logger;
  private readonly string _endpoint;
  private readonly CircuitBreaker _circuitBreaker;
  private bool _disposed;

  /// <summary>
  /// Maximum response body size (10 MB). Prevents unbounded reads from untrusted upstream.
  /// </summary>
  private const int MaxResponseBodyBytes = 10 * 1024 * 1024;

  /// <summary>
  /// Initializes a new instance of the <see cref="CloudBrainClient"/> class.
  /// </summary>
  /// <param name="endpoint">Base URL for Cloud Brain API.</param>
  /// <param name="apiKey">Optional API key for authentication.</param>
  /// <param name="logger">Logger instance.</param>
  /// <exception cref="ArgumentNullException">Thrown when endpoint or logger is null.</exception>
  /// <exception cref="ArgumentException">Thrown when endpoint is not a valid HTTPS URL.</exception>
  public CloudBrainClient(string endpoint, string? apiKey, ILogger<CloudBrainClient> logger)
  {
    _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    // Only accept well-formed absolute HTTPS URLs.
    if (!Uri.TryCreate(endpoint, UriKind.Absolute, out var parsedUri))
    {
      throw new ArgumentException($"Invalid endpoint URL: {endpoint}", nameof(endpoint));
    }

    if (parsedUri.Scheme != Uri.UriSchemeHttps)
    {
      throw new ArgumentException(
        $"CloudBrain endpoint must use HTTPS. Got: {parsedUri.Scheme}",
        nameof(endpoint));
    }

    // Accept: text/event-stream is a default header, so it also goes out on the non-streaming
    // SendAsync.
    _httpClient = new HttpClient();
    _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));

    if (!string.IsNullOrEmpty(apiKey))
    {
      _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
    }

    // Opens after 3 failures; 30 seconds after the last failure, calls are let through again.
    _circuitBreaker = new CircuitBreaker(3, TimeSpan.FromSeconds(30), logger);
  }

  /// <summary>
  /// Whether the Cloud Brain is currently available.
  /// </summary>
  public bool IsAvailable => _circuitBreaker.IsAvailable;

  /// <summary>
  /// Sends a request to Cloud Brain.
  /// </summary>
  /// <param name="request">The request to send.</param>
  /// <param name="cancellationToken">Cancellation token.</param>
  /// <returns>The response from Cloud Brain.</returns>
  public async Task<AssistantResponse> SendAsync(
      CloudBrainRequest request,
      CancellationToken cancellationToken = default)
  {
    // Throws rather than returning a failure, so callers must catch to fall back.
    if (!_circuitBreaker.IsAvailable)
    {
      _logger.LogWarning("Cloud Brain circuit breaker is open");
      throw new InvalidOperationException("Cloud Brain is currently unavailable");
    }

    try
    {
      var content = new StringContent(
          JsonSerializer.Serialize(request),
          Encoding.UTF8,
          "application/json");

      var response = await _httpClient.PostAsync(_endpoint, content, cancellationToken);
      response.EnsureSuccessStatusCode();

      // Cap response body size — large responses indicate untrusted upstream or runaway loops.
      // Rejects if Content-Length exceeds limit; aborts mid-stream with InvalidOperationException if exceeded.
      var responseBody = await ReadResponseWithLimitAsync(response, cancellationToken);
      // Success is recorded only after the size-limited body read, so an oversize body counts as a
      // failure.
      _circuitBreaker.RecordSuccess();

      return AssistantResponse.Success(responseBody, ResponseSource.CloudBrain);
    }
    catch (Exception ex)
    {
      // Every exception counts, including cancellation and the size-limit error, and all are
      // rethrown.
      _circuitBreaker.RecordFailure();
      _logger.LogError(ex, "Cloud Brain request failed");
      throw;
    }
  }

  /// <summary>
  /// Sends a request to Cloud Brain with SSE streaming.
  /// When the circuit breaker is open, a warning is logged and the stream ends without items.
  /// </summary>
  /// <param name="request">The request to send.</param>
  /// <param name="cancellationToken">
  /// Cancellation token. It is combined with any token passed to <c>GetAsyncEnumerator</c>.
  /// </param>
  /// <returns>Async enumerable of response tokens.</returns>
  public async IAsyncEnumerable<string> SendStreamingAsync(
      CloudBrainRequest request,
      [System.Runtime.CompilerServices.EnumeratorCancellationAttribute] CancellationToken cancellationToken = default)
  {
    if (!_circuitBreaker.IsAvailable)
    {
      _logger.LogWarning("Cloud Brain circuit breaker is open");
      yield break;
    }

    // A new message is built per call, since an HttpRequestMessage cannot be sent twice.
    var httpRequest = new HttpRequestMessage(HttpMethod.Post, _endpoint)
    {
      Content = new StringContent(
          JsonSerializer.Serialize(request),
          Encoding.UTF8,
          "application/json")
    };
    httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));

    HttpResponseMessage? response = null;
    Stream? stream = null;
    StreamReader? reader = null;

    try
    {
      response = await _httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
      response.EnsureSuccessStatusCode();

      stream = await response.Content.ReadAsStreamAsync();
      reader = new StreamReader(stream);

      // Cancellation ends the loop quietly and still records success, instead of throwing.
      while (!reader.EndOfStream && !cancellationToken.IsCancellationRequested)
      {
        var line = await reader.ReadLineAsync();
        // Only "data: " lines are yielded; event, id and comment lines and blank separators are
        // skipped. Multi-line data fields come out as separate items.
        if (string.IsNullOrEmpty(line) || !line.StartsWith("data: "))
          continue;

        // 6 is the length of "data: ", so "data: abc" yields "abc".
        var data = line.Substring(6);
        if (data == "[DONE]")
          break;

        yield return data;
      }

      // Reached only on normal completion. A failure in this method never calls RecordFailure, so
      // streaming errors do not open the breaker.
      _circuitBreaker.RecordSuccess();
    }
    finally
    {
      // Disposed in reverse order of creation; this also runs when the consumer stops enumerating
      // early.
      reader?.Dispose();
      stream?.Dispose();
      response?.Dispose();
    }
  }

  /// <summary>
  /// Streams the response body up to <see cref="MaxResponseBodyBytes"/>. Throws
  /// <see cref="InvalidOperationException"/> if the upstream sends more data than the limit
  /// — signals untrusted upstream or runaway response rather than silently truncating.
  /// </summary>
  private static async Task<string> ReadResponseWithLimitAsync(
      HttpResponseMessage response,
      CancellationToken cancellationToken)
  {
    // Reject early on known-oversize responses (Content-Length header).
    if (response.Content.Headers.ContentLength is { } contentLength && contentLength > MaxResponseBodyBytes)
    {
      throw new InvalidOperationException(
          $"Response body too large: {response.Content.Headers.ContentLength} bytes exceeds {MaxResponseBodyBytes} byte limit.");
    }

    using var stream = await response.Content.ReadAsStreamAsync();
    using var reader = new StreamReader(stream, Encoding.UTF8);

    // Use a bounded 8KB read buffer to avoid allocating a full MaxResponseBodyBytes array.
    // Continues reading until limit is exceeded or stream ends.
    var buffer = new char[8192];
    var sb = new StringBuilder();
    int charsRead;

    while ((charsRead = await reader.ReadAsync(buffer, 0, buffer.Length)) > 0)
    {
      cancellationToken.ThrowIfCancellationRequested();
      sb.Append(buffer, 0, charsRead);

      // Account for UTF-16 → bytes (2 bytes per char in .NET string representation).
      if ((long)sb.Length * 2 > MaxResponseBodyBytes)
      {
        throw new InvalidOperationException(
            $"Response body exceeded {MaxResponseBodyBytes} byte limit during read.");
      }
    }

    return sb.ToString();
  }

  public void Dispose()
  {
    // Safe to call more than once; the guard is not thread-safe, and calls after Dispose are not
    // blocked.
    if (_disposed) return;
    _httpClient.Dispose();
    _disposed = true;
  }
}
