using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using IF.AI.Assistant.Abstractions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Client for Cloud Brain API that provides codex runtime processing.
/// </summary>
/// <remarks>
/// <para>
/// <b>Security:</b> The API key is optional for the initial implementation.
/// When using API key authentication, the key is stored in memory for the
/// lifetime of the client and is not persisted or logged.
/// </para>
/// </remarks>
public sealed class CloudBrainClient : ICloudBrainClient, IDisposable
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CloudBrainClient> _logger;
    private readonly string _endpoint;
    /// <summary>
    /// Bounds friendly startup when Cloud Brain's awake-path runtime is absent or broken.
    /// A healthy first turn can take longer while that upstream runtime warms, so the cap
    /// is generous; other backends already have their own bounded timeouts.
    /// </summary>
    private static readonly TimeSpan StreamIdleTimeout = TimeSpan.FromSeconds(60);
    private readonly CircuitBreaker _circuitBreaker;
    private bool _disposed;

    // 10 MB response cap
    private const int MaxResponseBodyBytes = 10 * 1024 * 1024;

    // 1 MB per-line cap on the SSE stream. A
    // malformed or hostile `\n`-free stream must not buffer unboundedly.
    private const int MaxStreamLineChars = 1 * 1024 * 1024;

    public CloudBrainClient(string endpoint, string? apiKey, ILogger<CloudBrainClient> logger)
        : this(endpoint, apiKey, logger, new HttpClientHandler()) { }

    /// <summary>
    /// Primary constructor that accepts a caller-owned <see cref="HttpMessageHandler"/>.
    /// Used by the DI factory to inject the shared audited handler chain.
    /// </summary>
    internal CloudBrainClient(
        string endpoint,
        string? apiKey,
        ILogger<CloudBrainClient> logger,
        HttpMessageHandler handler)
    {
        // Checked for null before parsing, so a null endpoint fails with ArgumentNullException
        // rather than the invalid-URL error.
        _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Validate endpoint URL
        if (!Uri.TryCreate(endpoint, UriKind.Absolute, out var uri))
        {
            throw new ArgumentException($"Invalid endpoint URL: {endpoint}", nameof(endpoint));
        }

        // Enforce HTTPS
        if (uri.Scheme != "https")
        {
            throw new ArgumentException($"CloudBrain endpoint must use HTTPS. Got: {uri.Scheme}", nameof(endpoint));
        }

        _httpClient = new HttpClient(handler ?? throw new ArgumentNullException(nameof(handler)));
        // Cloud Brain declares itself streaming-only (text/event-stream,
        // tool_call frames under progress). Declare it explicitly so content
        // negotiation can't ever silently select a non-streaming representation
        // for this endpoint.
        _httpClient.DefaultRequestHeaders.Accept.Add(
            new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/event-stream"));
        // API key set once at construction; not mutated post-construction.
        if (!string.IsNullOrEmpty(apiKey))
        {
            // An empty or null key sends no Authorization header at all rather than an empty
            // Bearer value.
            _httpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiKey);
        }

        // Three recorded failures open the breaker for thirty seconds; both the full and the
        // streaming path feed the same breaker.
        _circuitBreaker = new CircuitBreaker(
            failureThreshold: 3,
            recoveryTimeout: TimeSpan.FromSeconds(30),
            logger: logger);
    }

    public bool IsAvailable => _circuitBreaker.IsAvailable;

    public async System.Threading.Tasks.Task<AssistantResponse> SendAsync(
        CloudBrainRequest request,
        CancellationToken cancellationToken = default)
    {
        // When open, the full request throws, whereas the streaming path ends with no frames;
        // callers must handle both behaviours.
        if (!_circuitBreaker.IsAvailable)
        {
            _logger.LogWarning("Cloud Brain circuit breaker is open");
            throw new InvalidOperationException("Cloud Brain is currently unavailable");
        }

        try
        {
            var json = JsonSerializer.Serialize(request);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync(_endpoint, content, cancellationToken);
            // A non-success status throws here and goes through the catch below, so HTTP errors
            // count toward opening the breaker.
            response.EnsureSuccessStatusCode();

            // Enforce 10 MB response cap before reading
            var responseJson = await ReadResponseWithLimitAsync(response, cancellationToken);

            _circuitBreaker.RecordSuccess();
            return AssistantResponse.Success(responseJson, ResponseSource.CloudBrain);
        }
        catch (Exception ex)
        {
            // Every exception counts as a failure here, including cancellation and oversize
            // responses, unlike the streaming path which excludes cancellation.
            _circuitBreaker.RecordFailure();

            _logger.LogError(ex, "Cloud Brain request failed");
            throw;
        }
    }

    /// <inheritdoc />
    /// <remarks>
    /// Preserve the codex backend's streaming wire format end to end.
    /// The production endpoint emits progress <c>tool_call</c> frames and the
    /// final <c>output_text</c> together in <c>text/event-stream</c>. This
    /// consumes the codex-compatible stream with the shared
    /// <see cref="SseDataReader"/> (bounded per-line, explicit [DONE] frames)
    /// and yields each raw JSON frame unchanged, so downstream reassembly is
    /// render-equal to the non-streaming response body.
    /// </remarks>
    public async IAsyncEnumerable<string> SendStreamingAsync(
        CloudBrainRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (!_circuitBreaker.IsAvailable)
        {
            _logger.LogWarning("Cloud Brain circuit breaker is open");
            yield break;
        }

        // Declared outside the try so the finally block can dispose whatever was opened, even when
        // setup fails part way.
        HttpResponseMessage? response = null;
        SseDataReader? reader = null;

        try
        {
            try
            {
                response = await OpenStreamAsync(request, cancellationToken);
                var stream = await response.Content.ReadAsStreamAsync();
                reader = new SseDataReader(
                    stream,
                    maxTotalChars: MaxResponseBodyBytes,
                    maxLineChars: MaxStreamLineChars,
                    idleTimeout: StreamIdleTimeout);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation during setup is not recorded, so a caller giving up does not push
                // the breaker toward open.
                _circuitBreaker.RecordFailure();
                throw;
            }

            // Cancellation ends the loop without throwing, and that case is still recorded as a
            // success below.
            while (!cancellationToken.IsCancellationRequested)
            {
                string? frame;
                try
                {
                    frame = await reader.ReadDataAsync(cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Transport fault or framing violation mid-stream: record the
                    // failure and let it surface to the caller.
                    _circuitBreaker.RecordFailure();
                    throw;
                }

                if (frame == null)
                {
                    // Null from the reader means the stream ended or sent [DONE]; either one
                    // leaves the loop normally.
                    break; // explicit [DONE] or clean end — never a silent cutoff
                }

                // Each frame is one complete JSON document, passed through as-is.
                yield return frame;
            }

            // Reached only when the loop finishes; if the consumer stops enumerating early, the
            // finally block runs and neither success nor failure is recorded.
            _circuitBreaker.RecordSuccess();
        }
        finally
        {
            reader?.Dispose();
            response?.Dispose();
        }
    }

    private async System.Threading.Tasks.Task<HttpResponseMessage> OpenStreamAsync(
        CloudBrainRequest request,
        CancellationToken cancellationToken)
    {
        var json = JsonSerializer.Serialize(request);
        var httpRequest = new HttpRequestMessage(HttpMethod.Post, _endpoint)
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json"),
        };
        // Ask explicitly for the event stream.
        httpRequest.Headers.Accept.Add(
            new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/event-stream"));

        // ResponseHeadersRead returns once headers arrive, so the body can be read frame by frame
        // instead of buffered whole.
        var response = await _httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

        try
        {
            response.EnsureSuccessStatusCode();
            return response;
        }
        catch
        {
            // On a non-success status the response is disposed here because the caller never
            // receives it to dispose.
            response.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Reads response content with a 10 MB limit, checking both Content-Length header
    /// and incrementally counting bytes read during streaming.
    /// </summary>
    private static async System.Threading.Tasks.Task<string> ReadResponseWithLimitAsync(
        HttpResponseMessage response,
        CancellationToken cancellationToken)
    {
        // Early rejection if Content-Length is known and exceeds limit
        if (response.Content.Headers.ContentLength > MaxResponseBodyBytes)
        {
            // A missing Content-Length compares as false and falls through to the counted read
            // below.
            throw new InvalidOperationException(
                $"Response body too large: {response.Content.Headers.ContentLength} bytes exceeds {MaxResponseBodyBytes} byte limit.");
        }

        // Stream-counting reader: count characters as we read chunks
        using var stream = await response.Content.ReadAsStreamAsync();
        using var reader = new StreamReader(stream, Encoding.UTF8);

        var buffer = new char[8192];
        var sb = new StringBuilder();
        int charsRead;

        while ((charsRead = await reader.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            // Checked between chunks, so cancellation is noticed only after a chunk has arrived.
            cancellationToken.ThrowIfCancellationRequested();

            sb.Append(buffer, 0, charsRead);

            // Check against 10 MB limit (conservatively counting 2 bytes per char for UTF-16)
            if (sb.Length * 2 > MaxResponseBodyBytes)
            {
                throw new InvalidOperationException(
                    $"Response body exceeded {MaxResponseBodyBytes} byte limit during read.");
            }
        }

        return sb.ToString();
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            // The handler passed to the internal constructor goes into HttpClient, and disposing
            // the HttpClient also disposes that handler.
            _httpClient.Dispose();

            _disposed = true;
        }
    }
}
