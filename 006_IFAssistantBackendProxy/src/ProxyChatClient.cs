/*
 * Sends chat requests through an injected transport and resolves backend tool-call requests
 * locally by invoking a caller-supplied delegate, appending the calls and results to the caller's
 * history list, and re-sending until the backend returns plain content. SendAsync runs that loop
 * over non-streaming calls only. SendStreamingAsync runs a shorter loop first, then streams
 * server-sent events; an empty stream is retried once by a shared Polly pipeline before one
 * non-streaming request is tried. Every path reads energy headers before anything else and turns
 * 403 replies into friendly responses. The request, message, tool and response types below are the
 * data these calls send and return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;

namespace IF.Assistant.Backend.Proxy;

/// <summary>
/// The caller's history list is changed in place by the tool loops, so after a call it also holds
/// each assistant tool-call message and each tool result.
/// </summary>
public sealed class ProxyChatClient : IDisposable
{
    /// <summary>
    /// Does every HTTP send; this class never disposes the transport or anything it returns beyond
    /// the response objects it reads.
    /// </summary>
    private readonly IProxyChatTransport _transport;
    private readonly string _deploymentName;
    private readonly ILogger _logger;

    /// <summary>
    /// Raised with a state and a level, taken from response headers or forced to ("Exhausted", "0")
    /// when a 403 mentions exhaustion.
    /// </summary>
    public event Action<string, string>? EnergyStateReceived;

    /// <summary>
    /// A missing logger falls back to NullLogger, so later logging calls need no null checks.
    /// </summary>
    public ProxyChatClient(IProxyChatTransport transport, string deploymentName, ILogger? logger = null)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        _deploymentName = deploymentName ?? throw new ArgumentNullException(nameof(deploymentName));
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
    }

    public string DeploymentName => _deploymentName;

    /// <summary>
    /// SendAsync tests attempt &lt;= 5, so it allows up to 6 requests and 6 tool rounds;
    /// SendStreamingAsync tests attempt &lt; 5, so its tool loop allows 5.
    /// </summary>
    private const int MaxAutoInvokeAttempts = 5;

    /// <summary>
    /// Sends a chat request. Automatically handles tool_calls locally:
    /// when the backend requests a local tool call,
    /// this method invokes the tool via <paramref name="invokeToolAsync"/>,
    /// appends the result to history, and re-sends to the backend.
    /// Loop is bounded to prevent infinite cycles.
    /// </summary>
    /// <param name="contentParts">Optional multimodal content parts (text + images) for the current prompt.</param>
    public async Task<ProxyChatResponse?> SendAsync(
        string prompt,
        List<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        Func<string, string, CancellationToken, Task<string>>? invokeToolAsync,
        IReadOnlyList<ProxyContentPart>? contentParts = null,
        CancellationToken cancellationToken = default)
    {
        // Holds "name:arguments" keys of every tool call already run in this call, so a repeated
        // request from the backend ends the loop.
        var invokedTools = new HashSet<string>();
        int attempt = 0;

        // The loop is left by returning a response, by a duplicate tool call, or when attempt
        // passes 5; the last two paths reach the null return below.
        while (attempt <= MaxAutoInvokeAttempts)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Content parts go only with the first request; tool-round re-sends carry the prompt
            // text and the grown history without the images.
            var request = BuildRequest(prompt, history, tools, attempt == 0 ? contentParts : null);
            LogRequestEstimate(prompt, history, "Chat");

            HttpResponseMessage response;
            try
            {
                response = await _transport.SendChatAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException ex) when (IsForbidden(ex))
            {
                // A 403 raised as an exception becomes a normal response with IsEnergyExhausted or
                // IsForbidden set instead of propagating.
                return ClassifyForbiddenResponse(ex);
            }

            // Headers are read before the status check, so energy state is reported even on a 403
            // reply.
            ExtractEnergyHeaders(response);

            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                return await ClassifyForbiddenResponseAsync(response).ConfigureAwait(false);

            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Disposed only after the body is read into a string; the 403 branch above hands
            // disposal to ClassifyForbiddenResponseAsync.
            response.Dispose();

            var result = ParseChatResponse(json);

            // With no handler, a tool-call reply falls through and is returned as it is, with
            // whatever content it carried.
            if (result.Status == "requires_tool_calls" && result.PendingToolCalls?.Count > 0 && invokeToolAsync != null)
            {
                // A duplicate returns null from SendAsync through the break; the history still
                // holds the earlier rounds.
                if (HasDuplicateToolCalls(result.PendingToolCalls, invokedTools))
                    break;

                // The assistant message carrying the calls has to come before the tool results, so
                // each result's ToolCallId points at a call already in history.
                AppendToolCallsToHistory(history, result);
                await InvokeToolsAsync(history, result.PendingToolCalls, invokeToolAsync, cancellationToken)
                    .ConfigureAwait(false);
                attempt++;
                continue;
            }

            // No tool calls or no handler — return result directly
            return BuildResponse(result);
        }

        // Reached after a duplicate break or after the sixth tool round.
        return null;
    }

    /// <summary>
    /// Runs a tool loop over non-streaming calls only when both tools and a handler are given,
    /// otherwise it goes straight to streaming. Non-empty content from the loop is returned without
    /// streaming. The result is null only when streaming and its fallback both give no text.
    /// </summary>
    public async Task<ProxyChatResponse?> SendStreamingAsync(
        string prompt,
        List<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        Func<string, string, CancellationToken, Task<string>>? invokeToolAsync,
        IReadOnlyList<ProxyContentPart>? contentParts = null,
        CancellationToken cancellationToken = default)
    {
        string? toolLoopFinalContent = null;

        // Handle tool calls via non-streaming first
        if (tools != null && invokeToolAsync != null)
        {
            // Scoped to this call, so a duplicate seen in an earlier SendStreamingAsync call does
            // not count here.
            var invokedTools = new HashSet<string>();
            int attempt = 0;

            // Unlike SendAsync, running out of attempts does not return null; control moves on to
            // streaming with the history as it stands.
            while (attempt < MaxAutoInvokeAttempts)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var request = BuildRequest(prompt, history, tools, attempt == 0 ? contentParts : null);
                LogRequestEstimate(prompt, history, "ToolLoop");

                HttpResponseMessage toolResponse;
                try
                {
                    toolResponse = await _transport.SendChatAsync(request, cancellationToken).ConfigureAwait(false);
                }
                catch (HttpRequestException ex) when (IsForbidden(ex))
                {
                    return ClassifyForbiddenResponse(ex);
                }

                ExtractEnergyHeaders(toolResponse);

                if (toolResponse.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    return await ClassifyForbiddenResponseAsync(toolResponse).ConfigureAwait(false);

                var toolJson = await toolResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                toolResponse.Dispose();

                var toolResult = ParseChatResponse(toolJson);

                // A reply with no pending calls ends the loop; its content is kept even when
                // empty, and empty content leads to a streaming re-send below.
                if (toolResult.Status != "requires_tool_calls" || toolResult.PendingToolCalls == null ||
                    toolResult.PendingToolCalls.Count == 0)
                {
                    // Only the content is kept, so model and token counts from this reply are not
                    // in the returned response.
                    toolLoopFinalContent = toolResult.Content;
                    break;
                }

                // A duplicate also falls through to streaming, which re-sends the history
                // including the earlier tool rounds.
                if (HasDuplicateToolCalls(toolResult.PendingToolCalls, invokedTools))
                    break;

                AppendToolCallsToHistory(history, toolResult);
                await InvokeToolsAsync(history, toolResult.PendingToolCalls, invokeToolAsync, cancellationToken)
                    .ConfigureAwait(false);
                attempt++;
            }
        }

        // Non-empty loop content is returned at once, which avoids a second request for the same
        // answer.
        if (!string.IsNullOrEmpty(toolLoopFinalContent))
        {
            _logger.LogDebug("Using tool loop final content directly ({Length} chars)", toolLoopFinalContent.Length);
            return new ProxyChatResponse { Content = toolLoopFinalContent, Model = _deploymentName };
        }

        // Stream with automatic retry on empty content
        var content = await StreamWithRetryAsync(prompt, history, tools, contentParts, cancellationToken)
            .ConfigureAwait(false);

        // Empty or null text from both streaming and its fallback ends in the null return.
        if (!string.IsNullOrEmpty(content))
            return new ProxyChatResponse { Content = content, Model = _deploymentName };

        _logger.LogError("All response paths returned empty content");
        return null;
    }

    /// <summary>
    /// The pipeline re-runs StreamResponseAsync once after 500 ms when it throws
    /// EmptyStreamException, so up to two stream attempts come before the single non-streaming
    /// fallback.
    /// </summary>
    private async Task<string?> StreamWithRetryAsync(
        string prompt,
        IList<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts,
        CancellationToken cancellationToken)
    {
        try
        {
            // The lambda gets the pipeline's own token, so a delay during a retry is cancelled
            // along with the caller's token.
            return await StreamRetryPipeline.ExecuteAsync(async ct =>
                await StreamResponseAsync(prompt, history, tools, contentParts, ct).ConfigureAwait(false),
                cancellationToken).ConfigureAwait(false);
        }
        catch (EmptyStreamException)
        {
            // Only EmptyStreamException reaches here; transport and JSON errors from the stream
            // still propagate to the caller.
            _logger.LogWarning("Streaming retry exhausted, falling back to non-streaming request");
            return await NonStreamingFallbackAsync(prompt, history, tools, contentParts, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sends one streaming request and joins the text chunks from "data: " lines. Returns partial
    /// text when cancelled, and throws EmptyStreamException when no text arrived and no
    /// cancellation was requested.
    /// </summary>
    private async Task<string?> StreamResponseAsync(
        string prompt,
        IList<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts,
        CancellationToken cancellationToken)
    {
        // The content parts are sent again here, so the streamed turn sees images even after a
        // tool loop that dropped them.
        var request = BuildRequest(prompt, history, tools, contentParts);
        LogRequestEstimate(prompt, history, "Stream");

        HttpResponseMessage response;
        try
        {
            response = await _transport.SendStreamAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException ex) when (IsForbidden(ex))
        {
            // Only the friendly text is passed on, so the caller gets it as ordinary content and
            // the retry pipeline sees a non-empty result.
            var forbiddenResult = ClassifyForbiddenResponse(ex);
            return forbiddenResult.Content;
        }

        // Runs before the 403 check, the same as the non-streaming paths.
        ExtractEnergyHeaders(response);

        if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
        {
            var forbidden = await ClassifyForbiddenResponseAsync(response).ConfigureAwait(false);
            return forbidden.Content;
        }

        _logger.LogDebug("Stream response: {StatusCode}", (int)response.StatusCode);

        var sb = new StringBuilder();
        // The using declarations close the stream and reader when the method exits, on every path
        // including an early return.
        using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        using var reader = new StreamReader(stream, Encoding.UTF8);

        // The loop also ends at end of stream (null line) or at a "[DONE]" marker.
        while (!cancellationToken.IsCancellationRequested)
        {
            var readTask = reader.ReadLineAsync();
            // ReadLineAsync takes no token here, so this source completes on cancellation and lets
            // WhenAny stop waiting on a blocked read.
            var tcs = new TaskCompletionSource<bool>();
            using var reg = cancellationToken.Register(() => tcs.TrySetResult(true));

            // Cancellation returns the text gathered so far instead of throwing.
            if (await Task.WhenAny(readTask, tcs.Task).ConfigureAwait(false) == tcs.Task)
                return sb.ToString(); // Return partial content on cancellation

            var line = await readTask.ConfigureAwait(false);
            if (line == null) break;

            // Skips blank separator lines and other SSE fields such as "event:" or comments; only
            // data lines carry chunks.
            if (!line.StartsWith("data: "))
                continue;

            // 6 is the length of "data: "; for example, "data: {\"content\":\"Hi\"}" gives the
            // JSON "{\"content\":\"Hi\"}".
            var data = line.Substring(6).Trim();
            if (data == "[DONE]")
                break;

            try
            {
                using var doc = JsonDocument.Parse(data);
                var root = doc.RootElement;

                string? chunk = null;
                // Two chunk shapes are accepted: a top-level "content" string, or
                // choices[0].delta.content.
                if (root.TryGetProperty("content", out var contentProp))
                {
                    chunk = contentProp.GetString();
                }
                else if (root.TryGetProperty("choices", out var choices) && choices.GetArrayLength() > 0)
                {
                    // Only the first choice is read; other choices in the same event are ignored.
                    var choice = choices[0];
                    if (choice.TryGetProperty("delta", out var delta) &&
                        delta.TryGetProperty("content", out var deltaContent))
                    {
                        chunk = deltaContent.GetString();
                    }
                }

                if (!string.IsNullOrEmpty(chunk))
                    sb.Append(chunk);
            }
            catch (JsonException)
            {
                // Skip malformed SSE data lines
            }
        }

        // An empty result counts as a failure only when not cancelled; a cancelled empty stream
        // returns null instead.
        if (sb.Length == 0 && !cancellationToken.IsCancellationRequested)
        {
            _logger.LogWarning("Streaming returned zero content chunks, will retry");
            throw new EmptyStreamException();
        }

        // Converts an empty builder to null so the caller's IsNullOrEmpty checks treat it the same
        // as nothing.
        return sb.Length > 0 ? sb.ToString() : null;
    }

    /// <summary>
    /// Fallback: send same request without streaming. One attempt only — streaming
    /// already exhausted retries, so no secondary retry needed.
    /// </summary>
    private async Task<string?> NonStreamingFallbackAsync(
        string prompt,
        IList<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts,
        CancellationToken cancellationToken)
    {
        // Builds the same request as the stream, content parts included, so the fallback asks the
        // same question.
        var request = BuildRequest(prompt, history, tools, contentParts);
        LogRequestEstimate(prompt, history, "NonStreamingFallback");

        HttpResponseMessage response;
        try
        {
            response = await _transport.SendChatAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException ex) when (IsForbidden(ex))
        {
            var forbiddenResult = ClassifyForbiddenResponse(ex);
            return forbiddenResult.Content;
        }

        ExtractEnergyHeaders(response);

        if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
        {
            var forbidden = await ClassifyForbiddenResponseAsync(response).ConfigureAwait(false);
            return forbidden.Content;
        }

        var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        response.Dispose();

        var parsed = ParseChatResponse(json);
        if (!string.IsNullOrEmpty(parsed.Content))
        {
            _logger.LogDebug("Non-streaming fallback returned {Length} chars", parsed.Content.Length);
        }
        else
        {
            _logger.LogError("Non-streaming fallback also returned empty content");
        }

        return parsed.Content;
    }

    /// <summary>Retries once when streaming returns no content.</summary>
    private static readonly ResiliencePipeline<string> StreamRetryPipeline = new ResiliencePipelineBuilder<string>()
        .AddRetry(new RetryStrategyOptions<string>
        {
            MaxRetryAttempts = 1,
            BackoffType = DelayBackoffType.Constant,
            Delay = TimeSpan.FromMilliseconds(500),
            ShouldHandle = new PredicateBuilder<string>()
                .Handle<EmptyStreamException>()
        })
        .Build();

    /// <summary>
    /// Private marker type, so the retry predicate and the catch in StreamWithRetryAsync match only
    /// the empty-stream case.
    /// </summary>
    private sealed class EmptyStreamException : Exception
    {
        public EmptyStreamException() : base("Streaming returned zero content chunks") { }
    }

    /// <summary>
    /// Returns true at the first key already seen. Keys added earlier in the same batch stay in the
    /// set, and a call repeated inside one batch is also caught.
    /// </summary>
    private bool HasDuplicateToolCalls(List<ProxyToolCall> toolCalls, HashSet<string> invokedTools)
    {
        foreach (var tc in toolCalls)
        {
            // For example, name "search" with arguments "{\"q\":\"x\"}" gives the key
            // "search:{\"q\":\"x\"}"; the same arguments with different spacing give a different
            // key.
            var key = tc.Name + ":" + tc.Arguments;
            if (!invokedTools.Add(key))
            {
                _logger.LogDebug("Duplicate tool call detected: {ToolName}, breaking loop", tc.Name);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Null content becomes "" because ProxyChatMessage.Content is a non-null string.
    /// </summary>
    private static void AppendToolCallsToHistory(List<ProxyChatMessage> history, ParsedChatResponse result)
    {
        history.Add(new ProxyChatMessage
        {
            Role = "assistant",
            Content = result.Content ?? "",
            ToolCalls = result.PendingToolCalls
        });
    }

    /// <summary>
    /// Runs the calls one at a time in backend order and appends one "tool" message per call. An
    /// exception from the handler propagates and leaves the history holding the assistant message
    /// and any results already added.
    /// </summary>
    private async Task InvokeToolsAsync(
        List<ProxyChatMessage> history,
        List<ProxyToolCall> toolCalls,
        Func<string, string, CancellationToken, Task<string>> invokeToolAsync,
        CancellationToken cancellationToken)
    {
        foreach (var tc in toolCalls)
        {
            // Checked before each call, so cancellation can stop a batch between tools.
            cancellationToken.ThrowIfCancellationRequested();
            ToolInvoking?.Invoke(tc.Name, tc.Arguments);
            var toolResult = await invokeToolAsync(tc.Name, tc.Arguments, cancellationToken)
                .ConfigureAwait(false);
            ToolCompleted?.Invoke(tc.Name, toolResult);
            // ToolCallId carries the backend's call id so the result can be matched to its
            // request.
            history.Add(new ProxyChatMessage
            {
                Role = "tool",
                Content = toolResult,
                ToolCallId = tc.Id
            });
        }
    }

    /// <summary>
    /// ToolInvoking gets (name, arguments) before each handler call; ToolCompleted gets (name,
    /// result) after it.
    /// </summary>
    public event Action<string, string>? ToolInvoking;
    public event Action<string, string>? ToolCompleted;

    /// <summary>
    /// The history list is passed by reference, not copied; an empty history is sent as null.
    /// </summary>
    private static ProxyChatRequest BuildRequest(
        string prompt,
        IList<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts = null) => new()
    {
        Prompt = prompt,
        PromptContentParts = contentParts,
        History = history.Count > 0 ? (IReadOnlyList<ProxyChatMessage>)history : null,
        ClientTools = tools
    };

    /// <summary>
    /// Falls back to the configured deployment name when the backend gives no model.
    /// </summary>
    private ProxyChatResponse BuildResponse(ParsedChatResponse result) => new()
    {
        Content = result.Content,
        Model = result.Model ?? _deploymentName,
        PromptTokens = result.PromptTokens,
        CompletionTokens = result.CompletionTokens,
        TotalTokens = result.TotalTokens
    };

    /// <summary>
    /// Invalid JSON makes JsonDocument.Parse throw JsonException, which is not caught here and
    /// reaches the caller of SendAsync or SendStreamingAsync.
    /// </summary>
    private static ParsedChatResponse ParseChatResponse(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        var result = new ParsedChatResponse
        {
            Status = root.TryGetProperty("status", out var s) ? s.GetString() : null,
            Content = root.TryGetProperty("content", out var c) ? c.GetString() : null,
            Model = root.TryGetProperty("model", out var m) ? m.GetString() : null,
        };

        // A missing field or non-array "pendingToolCalls" leaves PendingToolCalls null, which both
        // tool loops treat as a final answer.
        if (root.TryGetProperty("pendingToolCalls", out var toolCalls) && toolCalls.ValueKind == JsonValueKind.Array)
        {
            var list = new List<ProxyToolCall>();
            foreach (var tc in toolCalls.EnumerateArray())
            {
                // Missing or null id and name become "", and missing arguments become "{}", so
                // HasDuplicateToolCalls always builds a key from non-null parts.
                list.Add(new ProxyToolCall
                {
                    Id = tc.TryGetProperty("id", out var id) ? id.GetString() ?? "" : "",
                    Name = tc.TryGetProperty("name", out var name) ? name.GetString() ?? "" : "",
                    Arguments = tc.TryGetProperty("arguments", out var args) ? args.GetString() ?? "{}" : "{}"
                });
            }
            result.PendingToolCalls = list;
        }

        // Each missing usage field stays 0; a non-integer value makes GetInt32 throw.
        if (root.TryGetProperty("usage", out var usage) && usage.ValueKind == JsonValueKind.Object)
        {
            result.PromptTokens = usage.TryGetProperty("promptTokens", out var pt) ? pt.GetInt32() : 0;
            result.CompletionTokens = usage.TryGetProperty("completionTokens", out var ct) ? ct.GetInt32() : 0;
            result.TotalTokens = usage.TryGetProperty("totalTokens", out var tt) ? tt.GetInt32() : 0;
        }

        return result;
    }

    /// <summary>
    /// Matches on message text, so any HttpRequestException whose message contains "403" or
    /// "forbidden" in any case is treated as a 403.
    /// </summary>
    private static bool IsForbidden(HttpRequestException ex)
    {
        return ex.Message.Contains("403") ||
               ex.Message.IndexOf("Forbidden", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Classifies a 403/Forbidden response based on exception message.
    /// Exhausted energy → clean "out of energy" message.
    /// Other 403 → generic friendly message, sets IsForbidden for caller to decide.
    /// </summary>
    private ProxyChatResponse ClassifyForbiddenResponse(HttpRequestException ex)
    {
        var message = ex.Message;

        // The exhaustion check is a case-insensitive substring test on the exception message.
        if (message.IndexOf("exhausted", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            EnergyStateReceived?.Invoke("Exhausted", "0");
            return new ProxyChatResponse
            {
                Content = "I've run out of energy for now. Please try again later.",
                Model = _deploymentName,
                IsEnergyExhausted = true
            };
        }

        _logger.LogWarning("Chat endpoint returned 403 (non-energy): {Message}", message);
        return new ProxyChatResponse
        {
            Content = "Unable to reach the assistant right now. Please try again.",
            Model = _deploymentName,
            IsForbidden = true
        };
    }

    /// <summary>
    /// Classifies a Forbidden (HttpStatusCode.Forbidden) response by reading the body.
    /// </summary>
    private async Task<ProxyChatResponse> ClassifyForbiddenResponseAsync(HttpResponseMessage response)
    {
        // Reads the body before disposing, so this method owns the response from here on.
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        response.Dispose();

        // An empty body, or one without "exhausted", is treated as a generic 403 and logged at
        // warning level with the full body.
        if (!string.IsNullOrEmpty(body) && body.IndexOf("exhausted", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            EnergyStateReceived?.Invoke("Exhausted", "0");
            return new ProxyChatResponse
            {
                Content = "I've run out of energy for now. Please try again later.",
                Model = _deploymentName,
                IsEnergyExhausted = true
            };
        }

        _logger.LogWarning("Chat endpoint returned 403 (non-energy): {Response}", body);
        return new ProxyChatResponse
        {
            Content = "Unable to reach the assistant right now. Please try again.",
            Model = _deploymentName,
            IsForbidden = true
        };
    }

    /// <summary>
    /// Extracts energy-related headers from any response (success or error).
    /// Raises EnergyStateReceived when the backend reports an energy state.
    /// </summary>
    private void ExtractEnergyHeaders(HttpResponseMessage response)
    {
        // Nothing is raised without an X-Energy-State header; when present, only the first value
        // is used.
        if (response.Headers.TryGetValues("X-Energy-State", out var stateValues))
        {
            var state = stateValues.FirstOrDefault();
            string? level = null;
            if (response.Headers.TryGetValues("X-Energy-Level", out var levelValues))
                level = levelValues.FirstOrDefault();

            // The level may still be null when X-Energy-Level is missing; the event is raised
            // anyway with that null.
            if (state != null)
                EnergyStateReceived?.Invoke(state, level);
        }
    }

    /// <summary>
    /// Logs a rough token estimate for a chat request (char count / 4).
    /// Only logs when debug logging is enabled to avoid unnecessary computation.
    /// </summary>
    private void LogRequestEstimate(string prompt, IList<ProxyChatMessage> history, string requestType)
    {
        // Returns before walking the history when debug logging is off.
        if (!_logger.IsEnabled(LogLevel.Debug))
            return;

        var promptChars = prompt.Length;
        var historyChars = 0;
        foreach (var msg in history)
            historyChars += (msg.Content?.Length ?? 0);
        // Integer division by 4; for example, a 40-char prompt plus two 60-char messages gives (40
        // + 120) / 4 = 40.
        var estimatedTokens = (promptChars + historyChars) / 4;

        _logger.LogDebug(
            "{RequestType} — prompt: {PromptChars} chars, history: {HistoryCount} msgs (~{EstimatedTokens} tokens)",
            requestType, promptChars, history.Count, estimatedTokens);
    }

    /// <summary>
    /// Does nothing: the class holds no disposable state of its own, and the transport is not
    /// disposed here.
    /// </summary>
    public void Dispose() { }
}

/// <summary>Request to send to the chat backend.</summary>
public sealed class ProxyChatRequest
{
    /// <summary>
    /// The JsonPropertyName attributes give the camelCase wire names the backend reads.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("prompt")]
    public string Prompt { get; init; } = "";

    /// <summary>Optional multimodal content blocks (text + images) for the current prompt.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("promptContentParts")]
    public IReadOnlyList<ProxyContentPart>? PromptContentParts { get; init; }

    /// <summary>
    /// BuildRequest sets this to the caller's history list itself, or to null when that list is
    /// empty.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("history")]
    public IReadOnlyList<ProxyChatMessage>? History { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("clientTools")]
    public IReadOnlyList<ProxyToolDefinition>? ClientTools { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("maxTokens")]
    public int? MaxTokens { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("temperature")]
    public double? Temperature { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("sessionId")]
    public string? SessionId { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("metadata")]
    public IDictionary<string, string>? Metadata { get; init; }
}

/// <summary>A single message in a chat conversation (user, assistant, or tool result).</summary>
public sealed class ProxyChatMessage
{
    /// <summary>
    /// The tool loops add "assistant" and "tool" roles; "user" is only the default.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("role")]
    public string Role { get; init; } = "user";

    [System.Text.Json.Serialization.JsonPropertyName("content")]
    public string Content { get; init; } = "";

    /// <summary>Optional multimodal content blocks (text + images) for this message.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("contentParts")]
    public IReadOnlyList<ProxyContentPart>? ContentParts { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("toolCallId")]
    public string? ToolCallId { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("toolCalls")]
    public IReadOnlyList<ProxyToolCall>? ToolCalls { get; init; }
}

/// <summary>A tool call requested by the LLM.</summary>
public sealed class ProxyToolCall
{
    /// <summary>
    /// Set from the backend's pending call and copied into the tool result's ToolCallId.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public string Id { get; init; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; init; } = "";

    /// <summary>
    /// Kept as a raw JSON string and passed unchanged to the tool handler.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("arguments")]
    public string Arguments { get; init; } = "{}";
}

/// <summary>Definition of a tool exposed to or received from the LLM.</summary>
public sealed class ProxyToolDefinition
{
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; init; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string Description { get; init; } = "";

    /// <summary>
    /// Holds the parameter schema as a JSON string, not as a parsed object.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("parametersSchema")]
    public string ParametersSchema { get; init; } = "{}";
}

/// <summary>Response from a chat request.</summary>
public sealed class ProxyChatResponse
{
    /// <summary>
    /// Carries no JSON attributes; it is built in this class from a parsed reply or a 403
    /// classification.
    /// </summary>
    public string? Content { get; init; }
    public string? Model { get; init; }
    public int PromptTokens { get; init; }
    public int CompletionTokens { get; init; }
    public int TotalTokens { get; init; }
    /// <summary>
    /// At most one of these two flags is set, and only on a 403; both stay false on every other
    /// path.
    /// </summary>
    public bool IsEnergyExhausted { get; init; }
    public bool IsForbidden { get; init; }
}

/// <summary>Internal model for parsing the response JSON.</summary>
internal sealed class ParsedChatResponse
{
    /// <summary>
    /// Set by ParseChatResponse after construction, since the tool calls and usage are filled only
    /// when those fields are present.
    /// </summary>
    public string? Status { get; set; }
    public string? Content { get; set; }
    public string? Model { get; set; }
    public List<ProxyToolCall>? PendingToolCalls { get; set; }
    public int PromptTokens { get; set; }
    public int CompletionTokens { get; set; }
    public int TotalTokens { get; set; }
}

/// <summary>
/// A single content block in a multimodal message.
/// Type is "text" for text blocks, "image" for image blocks.
/// </summary>
public sealed class ProxyContentPart
{
    /// <summary>"text" or "image"</summary>
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public string Type { get; init; } = "text";

    [System.Text.Json.Serialization.JsonPropertyName("text")]
    public string? Text { get; init; }

    /// <summary>Base64-encoded image data (for image type).</summary>
    [System.Text.Json.Serialization.JsonPropertyName("imageBase64")]
    public string? ImageBase64 { get; init; }

    /// <summary>MIME type (for image type).</summary>
    [System.Text.Json.Serialization.JsonPropertyName("mediaType")]
    public string? MediaType { get; init; }

    /// <summary>
    /// A text block leaves ImageBase64 and MediaType null.
    /// </summary>
    public static ProxyContentPart FromText(string text) => new()
    {
        Type = "text",
        Text = text
    };

    /// <summary>
    /// The data is expected already base64-encoded; nothing here encodes or checks it.
    /// </summary>
    public static ProxyContentPart FromImage(string base64Data, string mediaType) => new()
    {
        Type = "image",
        ImageBase64 = base64Data,
        MediaType = mediaType
    };
}
