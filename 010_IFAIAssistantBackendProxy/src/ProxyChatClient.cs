using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Polly;
using Polly.Retry;

namespace IF.AI.Assistant.Backend.Proxy;

/// <summary>
/// Owns no disposable state; Dispose is empty, so one instance can be shared and callers need not
/// dispose it.
/// </summary>
public sealed class ProxyChatClient : IDisposable
{
    /// <summary>
    /// The cold-start budget named when the client gives up on streaming.
    ///
    /// <para>
    /// 40 seconds gives a cold start room to finish before the client lets go.
    /// The number is a measurement, not an opinion: re-cut it, with the reason,
    /// whenever the proxy's cold start is re-measured.
    /// </para>
    /// </summary>
    public static readonly TimeSpan ColdStartBudget = TimeSpan.FromSeconds(40);

    /// <summary>
    /// Read once at the start of each send, so changing MaxToolRounds mid-call does not change the
    /// budget of a loop already running.
    /// </summary>
    private int _maxToolRounds = 10;
    private readonly IProxyChatTransport _transport;
    private readonly string _deploymentName;
    private readonly ILogger _logger;

    // Four retries for a transient backend failure.
    internal const int TransientRetryAttempts = 4;

    // The doubling delay behind those four attempts: 3, 6, 12, 20 seconds.
    //
    // 20 seconds caps the wait so a long cold start cannot hold the caller open
    // past the point where the client would rather start a new request. When
    // the backend tells us to wait, [Retry-After] wins and this does not fire.
    private Func<int, TimeSpan> _retryDelay = RetryDelayFor;

    /// <summary>
    /// How long to wait before the given retry, in seconds: 3, 6, 12, capped at
    /// 20. The growth is the point; the cap is a guard against a long cold start.
    /// </summary>
    internal static TimeSpan RetryDelayFor(int attemptNumber)
        => TimeSpan.FromSeconds(Math.Min(3 * Math.Pow(2, attemptNumber), 20));

    /// <summary>
    /// The delay behind transient retries. Override in tests, so fault tests do
    /// not wait out the real delays.
    /// </summary>
    internal Func<int, TimeSpan> RetryDelay
    {
        get => _retryDelay;
        // Null restores the real delay rather than leaving a null delegate for DelayBefore to
        // call.
        set => _retryDelay = value ?? RetryDelayFor;
    }

    // An empty chat response is not a failure the request reports itself, and it
    // arrives only after the whole try already succeeded, so the transient retry
    // filter could never see it. Retried once, the way a cold start is: the same
    // prompt that came back empty answers on the next attempt often enough that
    // the cost of one extra request beats telling the user nothing is there.
    private readonly ResiliencePipeline<string> _retryPipeline;

    /// <summary>
    /// Fires just before a transient failure is retried, so a caller can say what
    /// is happening rather than leaving the user on a spinner.
    /// </summary>
    // Every retry names the cause and the delay. A silent retry
    // is how "the request timed out at 31 seconds" reads as "the app forgot".
    // Invoked before each retry with (attempt number, delay).
    public event Action<int, TimeSpan>? Retrying;

    // Energy and tool observability.
    public event Action<string, string?>? EnergyStateReceived;
    public event Action<DateTimeOffset?>? EnergyReplenishingAt;
    public event Action<string, string>? ToolInvoking;
    public event Action<string, string>? ToolCompleted;

    public string DeploymentName => _deploymentName;

    public int MaxToolRounds
    {
        get => _maxToolRounds;
        set => _maxToolRounds = ToolRoundLimit.Validate(value, nameof(value));
    }

    // How many requests the wait pipeline made, and for how long.
    private sealed class Attempts
    {
        public int Count { get; set; }
        /// <summary>
        /// Measured from construction, so Elapsed covers every attempt and every wait, not only the
        /// last request.
        /// </summary>
        public TimeSpan Elapsed => _clock.Elapsed;

        private readonly Stopwatch _clock = Stopwatch.StartNew();
    }

    // The failure a user reads, with what it cost to find out.
    private AssistantException Failure(
        HttpStatusCode status,
        Attempts? attempts,
        Exception? inner = null)
    {
        var code = (int)status;
        var reason = AssistantException.ReasonFor(code, errorCode: null);
        // With no Attempts (the 403 and final-answer paths) the failure counts as a single try.
        var count = attempts?.Count ?? 1;

        // Only a run the pipeline actually waited through took time the UI can
        // name. A single attempt took whatever the backend took.
        TimeSpan? waited = count > 1 ? attempts!.Elapsed : null;
        var message = FailureMessage(reason, code, count, waited);

        return new AssistantException(message, reason, code, count, waited, inner);
    }

    /// <summary>
    /// What a user sees when the client has given up.
    ///
    /// <para>
    /// Naming the reason tells an unavailable service apart from a refused
    /// request, a rate limit and rejected credentials.
    /// </para>
    /// </summary>
    internal static string FailureMessage(
        BackendFailureReason reason, int status, int attempts, TimeSpan? waited)
        => reason switch
        {
            // A run the pipeline waited through names how often and how long
            // it tried.
            BackendFailureReason.Unavailable when waited is { } w =>
                $"The assistant service did not answer. It was tried {attempts} times over about {w.TotalSeconds:0} " +
                $"seconds and last replied {status}. It may still be starting, or it may be down. Try again in a minute.",

            BackendFailureReason.Unavailable =>
                $"The assistant service is unavailable right now (it replied {status}). Try again in a minute.",

            BackendFailureReason.RateLimited =>
                $"The assistant service is receiving too many requests (it replied {status}). Try again in a minute.",

            BackendFailureReason.NotAuthorized =>
                $"The assistant service did not accept this app's credentials (it replied {status}).",

            _ => $"The assistant service rejected the request (it replied {status}).",
        };

    // Sends a chat through the wait pipeline, retrying transient statuses.
    private async Task<HttpResponseMessage> SendChatWaitingAsync(
        ProxyChatRequest request,
        string label,
        CancellationToken cancellationToken)
    {
        // One Attempts per call, shared with the pipeline's lambda, so the count survives the
        // exception that ends the pipeline.
        var attempts = new Attempts();

        try
        {
            // Forbidden and success responses come back undisposed; the caller owns them and
            // disposes them after reading.
            return await _waitPipeline.ExecuteAsync(async ct =>
            {
                attempts.Count++;
                var response = await _transport.SendChatAsync(request, ct).ConfigureAwait(false);

                // Energy exhaustion is separate and handled on its own path. This
                // pipeline is for the backend not being there yet.
                if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Forbidden)
                    return response;

                // The body is read before Dispose, because the content cannot be read once the
                // message is disposed.
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var status = response.StatusCode;
                var retryAfter = RetryAfterOf(response);
                response.Dispose();

                // Only a transient status takes another turn at the top. A real
                // 4xx ends the run right here, so a wrong key surfaced in seconds
                // instead of after a minute of waiting.
                if (IsTransient(status))
                {
                    _logger.LogWarning(
                        "{Label} request returned {StatusCode} from model {Model}, " +
                        "backend unavailable, body {Length} chars",
                        label, (int)status, _deploymentName, body?.Length ?? 0);
                    LogBodyAtDebug(label, body);

                    // Only this exception type is handled by the wait pipeline. The Failure thrown
                    // below passes straight out without a retry.
                    throw new TransientBackendException(status, body, retryAfter);
                }

                // A failure this turn cannot retry ends the run here.
                _logger.LogError(
                    "{Label} request returned {StatusCode} from model {Model}, body {Length} chars",
                    label, (int)status, _deploymentName, body?.Length ?? 0);
                LogBodyAtDebug(label, body);
                throw Failure(status, attempts);
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (TransientBackendException ex)
        {
            // End of the budget: the reason the UI states, with what it cost to
            // find out.
            throw Failure(ex.Status, attempts, ex);
        }
    }

    /// <summary>
    /// 408, 429 and every 5xx count as "not yet". Any other non-success status, including 401 and
    /// 404, fails on the first try.
    /// </summary>
    private static bool IsTransient(HttpStatusCode status)
        => (int)status >= 500 || status == HttpStatusCode.RequestTimeout ||
           status == (HttpStatusCode)429;

    /// <summary>
    /// A bounded snippet of a response body.
    ///
    /// <para>
    /// Bounded because of what received response bodies can
    /// cost, and because a 200 characters is enough to name the problem while
    /// showing a whole dependency-failure page is not.
    /// </para>
    /// </summary>
    // An empty body is rendered, not left out.
    private static string Snippet(string? body)
    {
        if (string.IsNullOrEmpty(body))
            return "<empty>";

        // Worked numbers: a 5,000-character body becomes its first 200 characters plus "...", so
        // 203 characters are logged.
        return body!.Length > 200 ? body.Substring(0, 200) + "..." : body;
    }

    /// <summary>
    /// The response body, at debug.
    ///
    /// <para>
    /// Names and sizes live at the levels an agent-run log shows; the body is
    /// the raw material of an incident, which is why it stays below them.
    /// </para>
    /// </summary>
    private void LogBodyAtDebug(string context, string? body)
        => _logger.LogDebug("{Context} body: {Body}", context, Snippet(body));

    // How long the service said to wait before it could serve. The
    // seconds are the delta-seconds form and the instant is the HTTP-date form;
    // the seconds win when both are present.
    private static TimeSpan? RetryAfterOf(HttpResponseMessage response)
    {
        var retryAfter = response.Headers.RetryAfter;
        if (retryAfter is null)
            return null;

        if (retryAfter.Delta is { } delta)
            return delta;

        if (retryAfter.Date is { } date)
        {
            // A date already in the past gives no wait. The caller then falls back to the doubling
            // delay instead of retrying with zero delay.
            var wait = date - DateTimeOffset.UtcNow;
            if (wait > TimeSpan.Zero)
                return wait;
        }

        return null;
    }

    private readonly ResiliencePipeline _waitPipeline;

    /// <summary>
    /// Waits out a cold start with one bounded pipeline.
    /// </summary>
    private ResiliencePipeline BuildWaitPipeline()
    {
        var builder = new ResiliencePipelineBuilder();

        // Of the five total requests, only TransientBackendException triggers a retry.
        // Cancellation and every other exception end the run immediately.
        builder.AddRetry(new RetryStrategyOptions
        {
            MaxRetryAttempts = TransientRetryAttempts,
            ShouldHandle = new PredicateBuilder().Handle<TransientBackendException>(),
            DelayGenerator = args => new ValueTask<TimeSpan?>(
                DelayBefore(args.Outcome.Exception, args.AttemptNumber)),

            // Every retry is announced, so a caller can tell the user.
            OnRetry = args => AnnounceRetry(args.AttemptNumber, args.RetryDelay)
        });

        return builder.Build();
    }

    /// <summary>
    /// The wait a retry owes: what the backend said, else the doubling delay.
    ///
    /// <para>
    /// A delay generator runs once before every retry, so it is the only place
    /// a [Retry-After] from the backend can take effect. Polly's [DelayGenerator]
    /// overrides its own backoff when it returns a delay.
    /// </para>
    /// </summary>
    private TimeSpan DelayBefore(Exception? failure, int attemptNumber)
        => failure is TransientBackendException { RetryAfter: { } wait }
            ? wait
            : _retryDelay(attemptNumber);

    /// <summary>
    /// Polly's AttemptNumber is zero-based and names the attempt that just failed, so +2 is the
    /// one-based number of the attempt about to run. The first retry is announced as attempt 2.
    /// </summary>
    private ValueTask AnnounceRetry(int attemptNumber, TimeSpan delay)
    {
        _logger.LogInformation(
            "Backend unavailable, waiting {Delay:0.0}s before attempt {Attempt}",
            delay.TotalSeconds, attemptNumber + 2);
        // Runs on the pipeline's thread, before the delay starts; a slow handler delays the retry
        // itself.
        Retrying?.Invoke(attemptNumber + 2, delay);
        return default;
    }

    private ResiliencePipeline<string> BuildRetryPipeline()
    {
        // The strategy added first is the outer one. The transient retry wraps the empty-stream
        // retry, so each transient attempt gets its own single empty retry. An
        // EmptyStreamException that outlives its one retry passes through the outer strategy
        // unhandled.
        var builder = new ResiliencePipelineBuilder<string>().AddRetry(new RetryStrategyOptions<string>
        {
            MaxRetryAttempts = TransientRetryAttempts,
            ShouldHandle = new PredicateBuilder<string>().Handle<TransientBackendException>(),
            DelayGenerator = args => new ValueTask<TimeSpan?>(
                DelayBefore(args.Outcome.Exception, args.AttemptNumber)),
            OnRetry = args => AnnounceRetry(args.AttemptNumber, args.RetryDelay)
        });

        // One retry, a beat later, for an answer with nothing in it. Transient
        // cold starts already have four retries over general delays; an empty
        // response is one in-band retry because the backend served it.
        builder.AddRetry(new RetryStrategyOptions<string>
        {
            MaxRetryAttempts = 1,
            BackoffType = DelayBackoffType.Constant,
            Delay = TimeSpan.FromMilliseconds(500),
            ShouldHandle = new PredicateBuilder<string>().Handle<EmptyStreamException>()
        });

        return builder.Build();
    }

    /// <summary>
    /// Raised when streaming returns a 200 response with zero content chunks.
    ///
    /// <para>
    /// Retried once by the retry pipeline; if the stream is still empty,
    /// [StreamWithRetryAsync] hands the request to the non-streaming fallback.
    /// </para>
    /// </summary>
    private sealed class EmptyStreamException : Exception
    {
        public EmptyStreamException()
            : base("Streaming returned zero content chunks") { }
    }

    /// <summary>
    /// A backend that did not answer in time at a transient status.
    ///
    /// <para>
    /// Thrown inside the pipeline so one retry policy sees the statuses
    /// that are transient and every other failure passes straight through.
    /// </para>
    /// </summary>
    private sealed class TransientBackendException : Exception
    {
        public TransientBackendException(HttpStatusCode status, string? body, TimeSpan? retryAfter)
            : base($"Backend returned {(int)status} ({status}), body {body?.Length ?? 0} chars")
        {
            Status = status;
            RetryAfter = retryAfter;
        }

        public HttpStatusCode Status { get; }
        public TimeSpan? RetryAfter { get; }
    }

    public ProxyChatClient(IProxyChatTransport transport, string deploymentName, ILogger? logger = null)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        _deploymentName = deploymentName ?? throw new ArgumentNullException(nameof(deploymentName));
        _logger = logger ?? NullLogger.Instance;
        _retryPipeline = BuildRetryPipeline();
        _waitPipeline = BuildWaitPipeline();
    }

    internal const string ToolChoiceNone = "none";

    /// <summary>
    /// Used as the error text of both obsolete overloads; with error: true, a call to either one
    /// fails to compile.
    /// </summary>
    internal const string MissingConversationIdMessage =
        "This overload sends no conversation ID. Call the overload that takes " +
        "conversationId, passing IAssistant.ConversationId for a conversational " +
        "turn, or null deliberately for a non-conversational caller. An adapter " +
        "fronting the proxy reads the ID with ConversationIds.Read from " +
        "PromptExecutionSettings.ExtensionData or ChatOptions.AdditionalProperties.";

    /// <summary>
    /// Obsolete: this overload sends no conversation ID. Use the
    /// overload that takes <c>conversationId</c> and pass
    /// <c>AssistantSession.ConversationId</c> for a conversational call, or
    /// <c>null</c> deliberately for a non-conversational one (roster, greeting).
    /// </summary>
    [Obsolete(MissingConversationIdMessage, error: true)]
    public Task<ProxyChatResponse?> SendAsync(
        string prompt,
        List<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        Func<string, string, CancellationToken, Task<string>>? invokeToolAsync,
        IReadOnlyList<ProxyContentPart>? contentParts = null,
        CancellationToken cancellationToken = default)
        => SendAsync(prompt, history, tools, invokeToolAsync, contentParts, null, cancellationToken);

    public async Task<ProxyChatResponse?> SendAsync(
        string prompt,
        List<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        Func<string, string, CancellationToken, Task<string>>? invokeToolAsync,
        IReadOnlyList<ProxyContentPart>? contentParts,
        string? conversationId,
        CancellationToken cancellationToken = default)
    {
        // Scoped to this one call: a tool call repeated with the same name and arguments within
        // one send ends the loop. The same call in a later send is allowed.
        var invokedTools = new HashSet<string>();
        string? loopEndReason = null;
        var maxToolRounds = _maxToolRounds;

        for (var attempt = 0; attempt < maxToolRounds; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Rebuilt each round from the same history list, which the tool steps below append to.
            // Each round therefore carries every earlier call and result.
            var request = BuildRequest(prompt, history, tools, contentParts, conversationId);
            LogRequestEstimate(prompt, history, "Chat");

            HttpResponseMessage response;
            try
            {
                response = await SendChatWaitingAsync(request, "Chat", cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException httpEx) when (IsForbidden(httpEx))
            {
                // Some transports throw on 403 instead of returning it; both shapes end in the
                // same energy classification.
                return ClassifyForbiddenResponse(httpEx);
            }

            var (energyStateHeader, energyResetsAtHeader) = ExtractEnergyHeaders(response);

            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                return await ClassifyForbiddenResponseAsync(response, energyStateHeader, energyResetsAtHeader).ConfigureAwait(false);
            }

            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Disposed only after reading; ReadAsStringAsync must finish first.
            response.Dispose();

            if (!TryParseChatResponse(json, "Chat", out var result))
                return null;

            // Tool calls with no invokeToolAsync are not run. The response is built from whatever
            // content arrived, which may be empty.
            if (result!.Status == "requires_tool_calls"
                && result.PendingToolCalls?.Count > 0
                && invokeToolAsync is not null)
            {
                if (HasDuplicateToolCalls(result.PendingToolCalls, invokedTools))
                {
                    loopEndReason = "the model repeated a tool call";
                    break;
                }

                // The assistant turn must go into history before its tool results, so each result
                // follows the call it answers.
                AppendToolCallsToHistory(history, result);
                await InvokeToolsAsync(
                    history, result.PendingToolCalls, invokeToolAsync, cancellationToken)
                    .ConfigureAwait(false);
                continue;
            }

            return BuildResponse(result, energyStateHeader, energyResetsAtHeader);
        }

        // The loop ran out of rounds without an answer text.
        // Asking once more, with tool calls forbidden, is the same move the
        // streaming path makes and it costs one round.
        //
        // Only when there were tools to forbid: with none, the backend could
        // never have answered this turn at all, and a second chat is the same
        // work that just ran out.
        if (tools is null || tools.Count == 0)
        {
            _logger.LogWarning("Tool loop ended without an answer and no tools were offered; returning no answer");
            return null;
        }

        return await FinalAnswerAsync(
            prompt, history, tools, contentParts, conversationId,
            loopEndReason ?? "every tool round was used", cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// One more chat with tool calls forbidden, for an answer the loop ran out
    /// of rounds without giving.
    /// </summary>
    private async Task<ProxyChatResponse?> FinalAnswerAsync(
        string prompt,
        List<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts,
        string? conversationId,
        string reason,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogInformation(
            "Tool loop ended without an answer ({Reason}); asking once more with tool calls forbidden",
            reason);

        // Same history and tools as the loop, with toolChoice "none". The model sees the tools and
        // their results but is asked not to call them.
        var request = BuildRequest(prompt, history, tools, contentParts, conversationId, ToolChoiceNone);
        LogRequestEstimate(prompt, history, "FinalAnswer");

        // A single request with no wait pipeline: a transient status here fails at once with a
        // count of one.
        var response = await SendNonStreamingAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.Forbidden is { } forbidden)
            return forbidden;

        var json = response.Json;
        var status = response.Status;
        var energyStateHeader = response.EnergyState;
        var energyResetsAtHeader = response.EnergyResetsAt;
        if (!IsSuccess(status))
        {
            _logger.LogError(
                "Final answer request returned {StatusCode} from model {Model}, body {Length} chars",
                (int)status, _deploymentName, json?.Length ?? 0);
            LogBodyAtDebug("Final answer request", json);
            throw Failure(status, attempts: null);
        }

        ParsedChatResponse result;
        try
        {
            // IsSuccess held, so a body is present; the forbidden case returned above.
            result = ParseChatResponse(json!);
        }
        catch (JsonException)
        {
            _logger.LogError(
                "Final answer request returned a body that is not JSON ({Length} chars)", json!.Length);
            return null;
        }

        // After a spent loop with tool calls forbidden, an answer with nothing
        // in it has nowhere left to retry to.
        if (string.IsNullOrEmpty(result.Content))
        {
            // The backend can come back with calls after all: not every
            // deployment honours toolChoice none. Naming which it was keeps
            // the two from reading alike.
            if (result.PendingToolCalls?.Count > 0)
            {
                _logger.LogWarning(
                    "Final answer request came back with {Count} tool calls; " +
                    "the server did not apply toolChoice \"none\"",
                    result.PendingToolCalls.Count);
            }
            else
            {
                _logger.LogError(
                    "Final answer request returned no content (status {Status})",
                    result.Status ?? ToolChoiceNone);
            }

            return null;
        }

        return BuildResponse(result, energyStateHeader, energyResetsAtHeader);
    }

    private static bool IsSuccess(HttpStatusCode status)
        => (int)status is >= 200 and < 300;

    /// <summary>
    /// Parses a response body that must be JSON, logging at the caller's site
    /// when it is not. Every chat path ends in the same parse, so
    /// one method answers all of them and names the one that failed.
    /// </summary>
    private bool TryParseChatResponse(string json, string label, out ParsedChatResponse? result)
    {
        try
        {
            result = ParseChatResponse(json);
            return true;
        }
        catch (JsonException)
        {
            // The body was not what the contract says: log it, hand back no
            // answer.
            _logger.LogError("{Label} request returned a body that is not JSON ({Length} chars)",
                label, json.Length);
            result = null;
            return false;
        }
    }

    private sealed class NonStreamingReply
    {
        /// <summary>
        /// Set only on a 403. The other fields then keep their defaults (Json empty, Status zero),
        /// and callers check this first.
        /// </summary>
        public ProxyChatResponse? Forbidden { get; init; }
        public HttpStatusCode Status { get; init; }
        public TimeSpan? RetryAfter { get; init; }
        public string? EnergyState { get; init; }
        public DateTimeOffset? EnergyResetsAt { get; init; }
        public string Json { get; init; } = "";
    }

    /// <summary>
    /// One plain request with no retry. Its callers decide what a failure means.
    /// </summary>
    private async Task<NonStreamingReply> SendNonStreamingAsync(
        ProxyChatRequest request,
        CancellationToken cancellationToken)
    {
        HttpResponseMessage response;
        try
        {
            response = await _transport.SendChatAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException httpEx) when (IsForbidden(httpEx))
        {
            return new NonStreamingReply { Forbidden = ClassifyForbiddenResponse(httpEx) };
        }

        var (energyStateHeader, energyResetsAtHeader) = ExtractEnergyHeaders(response);

        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            var classified = await ClassifyForbiddenResponseAsync(
                response, energyStateHeader, energyResetsAtHeader).ConfigureAwait(false);
            return new NonStreamingReply { Forbidden = classified };
        }

        // Read the body before returning: the HttpResponseMessage is disposed
        // below, and streaming content is only valid while the message lives.
        var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        var status = response.StatusCode;

        // Kept for the caller.
        var retryAfter = RetryAfterOf(response);

        response.Dispose();
        return new NonStreamingReply
        {
            Status = status,
            Json = json,
            RetryAfter = retryAfter,
            EnergyState = energyStateHeader,
            EnergyResetsAt = energyResetsAtHeader
        };
    }

    /// <summary>
    /// Prompt-only streaming form, obsolete: sends no conversation ID.
    /// See the obsolete marker on the other <c>SendStreamingAsync</c>
    /// overload.
    /// </summary>
    [Obsolete(MissingConversationIdMessage, error: true)]
    public Task<ProxyChatResponse?> SendStreamingAsync(
        string prompt,
        List<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        Func<string, string, CancellationToken, Task<string>>? invokeToolAsync,
        IReadOnlyList<ProxyContentPart>? contentParts = null,
        CancellationToken cancellationToken = default)
        => SendStreamingAsync(prompt, history, tools, invokeToolAsync, contentParts, null, cancellationToken);

    /// <summary>
    /// Full entry point, carrying the conversation ID the history hangs off.
    /// Every conversational overload funnels here.
    /// </summary>
    public async Task<ProxyChatResponse?> SendStreamingAsync(
        string prompt,
        List<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        Func<string, string, CancellationToken, Task<string>>? invokeToolAsync,
        IReadOnlyList<ProxyContentPart>? contentParts,
        string? conversationId,
        CancellationToken cancellationToken = default)
    {
        // The loop mirrors [SendAsync]'s: takes one round's answer
        // text when the model answers directly, runs tool calls, and forbids
        // calls after the budget like the non-streaming path.
        // Energy from an earlier hop in the tool loop, so the final response
        // still carries it when the last hop's headers are absent.
        string? carriedEnergyState = null;
        // Carried forward hop by hop, so a hop without energy headers does not erase state
        // reported by an earlier one.
        DateTimeOffset? carriedEnergyResetsAt = null;

        var forbidToolCalls = false;

        // With no tools or no invoker the loop is skipped entirely, and the turn goes straight to
        // a single stream with no toolChoice.
        if (tools is not null && invokeToolAsync is not null)
        {
            var invokedTools = new HashSet<string>();
            string? loopEndReason = null;
            var maxToolRounds = _maxToolRounds;

            for (var attempt = 0; attempt < maxToolRounds; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var request = BuildRequest(prompt, history, tools, contentParts, conversationId);
                LogRequestEstimate(prompt, history, "ToolLoop");

                HttpResponseMessage toolResponse;
                try
                {
                    toolResponse = await SendChatWaitingAsync(
                        request, "Tool loop", cancellationToken).ConfigureAwait(false);
                }
                catch (HttpRequestException httpEx) when (IsForbidden(httpEx))
                {
                    return ClassifyForbiddenResponse(httpEx);
                }

                var (toolEnergyState, toolEnergyResetsAt) = ExtractEnergyHeaders(toolResponse);
                carriedEnergyState = toolEnergyState ?? carriedEnergyState;
                carriedEnergyResetsAt = toolEnergyResetsAt ?? carriedEnergyResetsAt;

                if (toolResponse.StatusCode == HttpStatusCode.Forbidden)
                {
                    return await ClassifyForbiddenResponseAsync(
                        toolResponse, toolEnergyState, toolEnergyResetsAt).ConfigureAwait(false);
                }

                var json = await toolResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                toolResponse.Dispose();

                if (!TryParseChatResponse(json, "Tool loop", out var result))
                    return null;

                // Any round that does not ask for tools is the answer, even with empty content.
                // Empty content here returns an empty answer rather than streaming again.
                if (result!.Status != "requires_tool_calls" || result.PendingToolCalls is not { Count: > 0 })
                {
                    // The model answered in a round that still had a budget.
                    return BuildResponse(result, toolEnergyState, toolEnergyResetsAt);
                }

                if (HasDuplicateToolCalls(result.PendingToolCalls, invokedTools))
                {
                    loopEndReason = "the model repeated a tool call";
                    break;
                }

                AppendToolCallsToHistory(history, result);
                await InvokeToolsAsync(
                    history, result.PendingToolCalls, invokeToolAsync, cancellationToken)
                    .ConfigureAwait(false);
            }

            // The budget was spent. The tool results are in [history], so one
            // more hop, with tool calls forbidden, lets the model answer from
            // them.
            forbidToolCalls = true;
            // Reached both after a duplicate break and after the last round; the stream below then
            // carries "none".
            _logger.LogInformation(
                "Tool loop ended without an answer ({Reason}); streaming the answer with tool calls forbidden",
                loopEndReason ?? "every tool round was used");
        }

        var response = await StreamWithRetryAsync(
            prompt, history, tools, contentParts, conversationId,
            forbidToolCalls ? ToolChoiceNone : null, cancellationToken).ConfigureAwait(false);
        if (response?.Forbidden is { } forbidden)
            return forbidden;
        // An empty or null stream result reports no answer. Carried energy state is then not
        // raised, and nothing is returned.
        if (response is not null && !string.IsNullOrEmpty(response.Content))
        {
            var finalState = response.EnergyState ?? carriedEnergyState;
            var finalResetsAt = response.EnergyResetsAt ?? carriedEnergyResetsAt;
            if (finalResetsAt is not null)
                EnergyReplenishingAt?.Invoke(finalResetsAt);

            return new ProxyChatResponse
            {
                Content = response.Content,
                Model = _deploymentName,
                EnergyState = finalState,
                EnergyResetsAt = finalResetsAt
            };
        }

        _logger.LogError("All response paths returned empty content");
        return null;
    }

    /// <summary>
    /// Streams the answer, retrying once when the stream opens and delivers
    /// nothing, then falling back to the non-streaming endpoint
    /// when the stream stays empty or a transient failure outlasts the pipeline.
    /// </summary>
    private async Task<StreamedResponse?> StreamWithRetryAsync(
        string prompt,
        IList<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts,
        string? conversationId,
        string? toolChoice,
        CancellationToken cancellationToken)
    {
        // The pipeline yields a string so the empty case can retry like the
        // transient one. The response object travels out alongside it, because
        // the string is all the pipeline can vary its result on.
        StreamedResponse? captured = null;
        // Counts stream attempts and the fallback together, so the final failure message names
        // every request made.
        var attempts = new Attempts();

        try
        {
            var content = await _retryPipeline.ExecuteAsync(async ct =>
            {
                attempts.Count++;
                var response = await StreamResponseAsync(
                    prompt, history, tools, contentParts, conversationId, toolChoice, attempts, ct).ConfigureAwait(false);
                // Captured on every attempt, so after a retry it holds the last attempt's
                // response, not the first.
                captured = response;
                return response?.Content;
            }, cancellationToken).ConfigureAwait(false);

            // captured is null when the stream ended empty under cancellation. The content is then
            // null too, so the result carries no text.
            return captured ?? new StreamedResponse { Content = content };
        }
        catch (TransientBackendException ex)
        {
            // The budget logged is the fixed ColdStartBudget, not the time actually spent;
            // attempts.Elapsed holds that.
            _logger.LogWarning(
                "Backend still unavailable after {Budget}s ({Reason}); trying non-streaming once",
                ColdStartBudget.TotalSeconds, ex.Message);

            return await NonStreamingFallbackAsync(
                prompt, history, tools, contentParts, conversationId, toolChoice, attempts, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (EmptyStreamException)
        {
            _logger.LogWarning("Streaming returned 200 with no content, trying non-streaming once");

            return await NonStreamingFallbackAsync(
                prompt, history, tools, contentParts, conversationId, toolChoice, attempts, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private async Task<StreamedResponse?> StreamResponseAsync(
        string prompt,
        IList<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts,
        string? conversationId,
        string? toolChoice,
        Attempts attempts,
        CancellationToken cancellationToken)
    {
        // Tools travel as request objects.
        var request = BuildRequest(prompt, history, tools, contentParts, conversationId, toolChoice);
        LogRequestEstimate(prompt, history, "Stream");

        HttpResponseMessage streamResponse;
        try
        {
            streamResponse = await _transport.SendStreamAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException httpEx) when (IsForbidden(httpEx))
        {
            var classified = ClassifyForbiddenResponse(httpEx);
            // The exhausted-energy message is returned as content, so it counts as a non-empty
            // answer and is not retried.
            return new StreamedResponse { Content = classified.Content, EnergyState = classified.EnergyState, EnergyResetsAt = classified.EnergyResetsAt, Forbidden = classified };
        }

        var (energyStateHeader, energyResetsAtHeader) = ExtractEnergyHeaders(streamResponse);

        if (streamResponse.StatusCode == HttpStatusCode.Forbidden)
        {
            var classified = await ClassifyForbiddenResponseAsync(
                streamResponse, energyStateHeader, energyResetsAtHeader).ConfigureAwait(false);
            return new StreamedResponse {
                Content = classified!.Content,
                EnergyState = classified.EnergyState,
                EnergyResetsAt = classified.EnergyResetsAt,
                Forbidden = classified
            };
        }

        _logger.LogDebug("Stream response: {StatusCode}", (int)streamResponse.StatusCode);

        if (!streamResponse.IsSuccessStatusCode)
        {
            // Read it: the reason the backend refused is otherwise thrown away,
            // and "service unavailable" then says the same about a cold start, a
            // crash loop, and a dead dependency.
            var body = await streamResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            var retryAfter = RetryAfterOf(streamResponse);
            var status = streamResponse.StatusCode;
            streamResponse.Dispose();

            // Only a status that says "not yet" is worth the wait. A real answer
            // is a bug or a wrong key, and waiting for it helps nothing.
            if (IsTransient(status))
            {
                _logger.LogWarning(
                    "Stream returned {StatusCode} from model {Model}, backend unavailable, body {Length} chars",
                    (int)status, _deploymentName, body?.Length ?? 0);
                LogBodyAtDebug("Stream", body);

                throw new TransientBackendException(status, body, retryAfter);
            }

            // A failure this turn cannot retry ends the run here:
            // quieter, shorter, and naming a cause the user can act on.
            _logger.LogError(
                "Stream returned {StatusCode} from model {Model}, body {Length} chars",
                (int)status, _deploymentName, body?.Length ?? 0);
            LogBodyAtDebug("Stream", body);

            // Not a TransientBackendException, so neither retry strategy handles it and it reaches
            // the caller unchanged.
            throw Failure(status, attempts);
        }

        var sb = new StringBuilder();

        using var stream = await streamResponse.Content.ReadAsStreamAsync().ConfigureAwait(false);
        using var reader = new StreamReader(stream, Encoding.UTF8);

        while (!cancellationToken.IsCancellationRequested)
        {
            // The StreamReader.ReadLineAsync available to .NET Standard 2.0 takes no token. Racing
            // it against a task completed by the token is the only way to stop waiting on a
            // stalled stream.
            var readTask = reader.ReadLineAsync();
            var tcs = new TaskCompletionSource<bool>();

            using (cancellationToken.Register(() => tcs.TrySetResult(true)))
            {
                // On cancellation the pending read is abandoned, not awaited. The using blocks
                // then dispose the reader and stream beneath it.
                if (await Task.WhenAny(readTask, tcs.Task).ConfigureAwait(false) == tcs.Task)
                {
                    // Cancelled mid-read: hand back what has arrived so far.
                    return new StreamedResponse
                    {
                        Content = sb.ToString(),
                        EnergyState = energyStateHeader,
                        EnergyResetsAt = energyResetsAtHeader
                    };
                }
            }

            var line = await readTask.ConfigureAwait(false);
            if (line is null) break;

            if (!line.StartsWith("data: "))
                continue;

            // "data: " is six characters, so the payload starts at index 6. Lines such as "event:"
            // or blank keep-alives are skipped above.
            var data = line.Substring(6).Trim();
            if (data == "[DONE]") break;

            try
            {
                using var doc = JsonDocument.Parse(data);
                var root = doc.RootElement;
                string? delta = null;

                // Two frame shapes are accepted: a flat {"content": …} and the
                // choices[0].delta.content form. Frames carrying neither add nothing.
                if (root.TryGetProperty("content", out var contentProp))
                {
                    delta = contentProp.GetString();
                }
                else if (root.TryGetProperty("choices", out var choices) &&
                         choices.GetArrayLength() > 0)
                {
                    var choice = choices[0];
                    if (choice.TryGetProperty("delta", out var deltaProp) &&
                        deltaProp.TryGetProperty("content", out var textProp))
                    {
                        delta = textProp.GetString();
                    }
                }

                if (!string.IsNullOrEmpty(delta))
                    sb.Append(delta);
            }
            catch (JsonException)
            {
                // SSE frames may arrive partially formed or non-JSON
                // (heartbeats, comments); such frames are skipped.
            }
        }

        // Cancellation with nothing received returns null rather than throwing, so a cancelled
        // turn is not retried or sent to the fallback.
        if (sb.Length == 0 && !cancellationToken.IsCancellationRequested)
        {
            _logger.LogWarning("Streaming returned zero content chunks, will retry");
            throw new EmptyStreamException();
        }

        return sb.Length > 0
            ? new StreamedResponse
            {
                Content = sb.ToString(),
                EnergyState = energyStateHeader,
                EnergyResetsAt = energyResetsAtHeader
            }
            : null;
    }

    private sealed class StreamedResponse
    {
        public string? Content { get; set; }
        public string? EnergyState { get; set; }
        public DateTimeOffset? EnergyResetsAt { get; set; }
        public ProxyChatResponse? Forbidden { get; set; }
    }

    private async Task<StreamedResponse?> NonStreamingFallbackAsync(
        string prompt,
        IList<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts,
        string? conversationId,
        string? toolChoice,
        Attempts attempts,
        CancellationToken cancellationToken)
    {
        // The fallback counts as one more attempt, so a stream that failed 5 times and then fell
        // back reports 6.
        attempts.Count++;
        var request = BuildRequest(prompt, history, tools, contentParts, conversationId, toolChoice);
        LogRequestEstimate(prompt, history, "NonStreamingFallback");

        var response = await SendNonStreamingAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.Forbidden is { } forbidden)
            return new StreamedResponse { Content = forbidden.Content,
                EnergyState = forbidden.EnergyState,
                EnergyResetsAt = forbidden.EnergyResetsAt,
                Forbidden = forbidden };

        var json = response.Json;
        var energyStateHeader = response.EnergyState;
        var energyResetsAtHeader = response.EnergyResetsAt;

        // Throws rather than collapsing to null, so [attempts] survives to the
        // message the user reads.
        if (!IsSuccess(response.Status))
        {
            var status = response.Status;
            if (IsTransient(status))
            {
                _logger.LogWarning(
                    "Non-streaming fallback returned {StatusCode} from model {Model}, backend unavailable, body {Length} chars",
                    (int)status, _deploymentName, json?.Length ?? 0);
                LogBodyAtDebug("Non-streaming fallback", json);

                // A transient status here is not retried. The fallback is the last request, so it
                // fails with the full attempt count and elapsed time.
                throw Failure(status, attempts);
            }

            _logger.LogError(
                "Non-streaming fallback returned {StatusCode} from model {Model}, body {Length} chars",
                (int)status, _deploymentName, json?.Length ?? 0);
            LogBodyAtDebug("Non-streaming fallback", json);

            throw Failure(status, attempts);
        }

        ParsedChatResponse result;
        try
        {
            result = ParseChatResponse(json!);
        }
        catch (JsonException)
        {
            // A 200 with a body that is not the contract (HTML error pages, etc.)
            // is a service bug: log at error and return no answer.
            _logger.LogError("Non-streaming fallback returned a body that is not JSON ({Length} chars)",
                json!.Length);
            return null;
        }

        if (!string.IsNullOrEmpty(result.Content))
        {
            _logger.LogDebug("Non-streaming fallback returned {Length} chars", result.Content!.Length);
        }
        else if (toolChoice == ToolChoiceNone && result.PendingToolCalls?.Count > 0)
        {
            // After a spent loop with tool calls forbidden, the server came back
            // with calls anyway: not every deployment honours toolChoice none.
            _logger.LogWarning(
                "Non-streaming fallback came back with {Count} tool calls; " +
                "the server did not apply toolChoice \"none\"",
                result.PendingToolCalls!.Count);
        }
        else
        {
            _logger.LogError("Non-streaming fallback returned 200 with no content");
        }

        // Returned even with empty content. The caller treats an empty Content as no answer.
        return new StreamedResponse
        {
            Content = result.Content,
            EnergyState = result.EnergyState ?? energyStateHeader,
            EnergyResetsAt = result.EnergyResetsAt ?? energyResetsAtHeader
        };
    }

    /// <summary>True when any call in [toolCalls] is one this run has already made.</summary>
    private bool HasDuplicateToolCalls(List<ProxyToolCall> toolCalls, HashSet<string> invokedTools)
    {
        foreach (var tc in toolCalls)
        {
            // The name's length leads the key, so a ':' in a name cannot make two calls collide.
            // Name "a" with arguments "b:c" gives "1:a:b:c", while name "a:b" with arguments "c"
            // gives "3:a:b:c".
            var key = $"{tc.Name.Length}:{tc.Name}:{tc.Arguments}";
            // Calls in the current batch are recorded as they are checked, so two identical calls
            // in one response also count as a repeat.
            if (!invokedTools.Add(key))
            {
                _logger.LogDebug("Duplicate tool call detected: {ToolName}, breaking loop", tc.Name);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Records the assistant turn that requested the tools, so the next request
    /// can carry the tool results the backend expects after it.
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

    private async Task InvokeToolsAsync(
        List<ProxyChatMessage> history,
        List<ProxyToolCall> toolCalls,
        Func<string, string, CancellationToken, Task<string>> invokeToolAsync,
        CancellationToken cancellationToken)
    {
        foreach (var tc in toolCalls)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ToolInvoking?.Invoke(tc.Name, tc.Arguments);

            // Tools run one at a time in the order the model listed them. A throwing tool ends the
            // send with no result added for it.
            var toolResult = await invokeToolAsync(tc.Name, tc.Arguments, cancellationToken).ConfigureAwait(false);
            ToolCompleted?.Invoke(tc.Name, toolResult);

            history.Add(new ProxyChatMessage
            {
                Role = "tool",
                Content = toolResult,
                ToolCallId = tc.Id
            });
        }
    }

    private static ProxyChatRequest BuildRequest(
        string prompt,
        IList<ProxyChatMessage> history,
        IReadOnlyList<ProxyToolDefinition>? tools,
        IReadOnlyList<ProxyContentPart>? contentParts = null,
        string? conversationId = null,
        string? toolChoice = null)
    {
        // The conversation ID lets the backend tell two turns of one
        // conversation apart.
        return new ProxyChatRequest
        {
            Prompt = prompt,
            PromptContentParts = contentParts,
            History = history.Count > 0 ? (IReadOnlyList<ProxyChatMessage>)history : null,
            ClientTools = tools,
            SessionId = ConversationIds.IsValid(conversationId) ? conversationId : null,
            // The wire name is still `runId`, by design: the conversation ID
            // outgrew it but the field did not.
            RunId = RunContext.IsValid(RunContext.CurrentRunId) ? RunContext.CurrentRunId : null,
            ToolChoice = toolChoice
        };
    }

    private ProxyChatResponse BuildResponse(
        ParsedChatResponse result,
        string? energyStateHeader = null,
        DateTimeOffset? energyResetsAtHeader = null)
    {
        // The body value is taken when present, the header otherwise.
        var effectiveState = result.EnergyState ?? energyStateHeader;
        // A body value wins over its header field by field, so the state can come from the body
        // while the reset time comes from a header.
        var effectiveResetsAt = result.EnergyResetsAt ?? energyResetsAtHeader;

        if (effectiveResetsAt is not null)
            EnergyReplenishingAt?.Invoke(effectiveResetsAt);

        return new ProxyChatResponse
        {
            Content = result.Content,
            Model = result.Model ?? _deploymentName,
            PromptTokens = result.PromptTokens,
            CompletionTokens = result.CompletionTokens,
            TotalTokens = result.TotalTokens,
            EnergyState = effectiveState,
            EnergyResetsAt = effectiveResetsAt
        };
    }

    private static DateTimeOffset? TryReadDateTimeOffsetFromJson(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var prop))
            return null;
        if (prop.ValueKind != JsonValueKind.String)
            return null;
        return TryParseTimestamp(prop.GetString());
    }

    /// <summary>
    /// Parses an ISO 8601 timestamp. A value without a trailing [Z] and no
    /// explicit offset is rejected: proxy-side UTC instants emitted without a
    /// designator would otherwise be reinterpreted as local device time.
    /// </summary>
    private static DateTimeOffset? TryParseTimestamp(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        var trimmed = raw!.Trim();
        if (!DateTimeOffset.TryParse(
                trimmed,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind,
                out var parsed))
        {
            return null;
        }

        // Require an explicit Z or numeric offset suffix so a UTC instant
        // without designator is not silently treated as local time.
        if (!HasExplicitOffsetSuffix(trimmed))
            return null;

        return parsed;
    }

    private static bool HasExplicitOffsetSuffix(string s)
    {
        if (s.Length == 0)
            return false;

        var last = s[s.Length - 1];
        if (last == 'Z' || last == 'z')
            return true;

        if (s.Length >= 6)
        {
            var tail = s.Substring(s.Length - 6);
            // Matches the "+hh:mm" form, e.g. "+05:30" as the last six characters.
            if (tail[0] is '+' or '-' && tail[3] == ':' &&
                char.IsDigit(tail[1]) && char.IsDigit(tail[2]) &&
                char.IsDigit(tail[4]) && char.IsDigit(tail[5]))
                return true;
        }

        // "+0000" / "-0000" form: sign + 4 digits, no colon separator.
        if (s.Length > 10)
        {
            var offsetStart = s.Length - 5;
            var sign = s[offsetStart];
            if (sign is '+' or '-' &&
                char.IsDigit(s[offsetStart + 1]) &&
                char.IsDigit(s[offsetStart + 2]) &&
                char.IsDigit(s[offsetStart + 3]) &&
                char.IsDigit(s[offsetStart + 4]))
                return true;
        }

        return false;
    }

    private static ParsedChatResponse ParseChatResponse(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        var result = new ParsedChatResponse
        {
            Status = root.TryGetProperty("status", out var statusProp) ? statusProp.GetString() : null,
            Content = root.TryGetProperty("content", out var contentProp) ? contentProp.GetString() : null,
            Model = root.TryGetProperty("model", out var modelProp) ? modelProp.GetString() : null,
            EnergyState = root.TryGetProperty("energyState", out var energyStateProp)
                ? energyStateProp.GetString()
                : null,
            EnergyResetsAt = TryReadDateTimeOffsetFromJson(root, "energyResetsAt")
        };

        if (root.TryGetProperty("pendingToolCalls", out var callsProp) && callsProp.ValueKind == JsonValueKind.Array)
        {
            result.PendingToolCalls = [];
            foreach (var call in callsProp.EnumerateArray())
            {
                result.PendingToolCalls.Add(new ProxyToolCall
                {
                    Id = call.TryGetProperty("id", out var id) ? id.GetString() ?? "" : "",
                    Name = call.TryGetProperty("name", out var name) ? name.GetString() ?? "" : "",
                    Arguments = call.TryGetProperty("arguments", out var args) ? args.GetString() ?? "{}" : "{}"
                });
            }
        }

        if (root.TryGetProperty("usage", out var usageProp) && usageProp.ValueKind == JsonValueKind.Object)
        {
            // Missing counters default to 0, and a non-integer value throws from GetInt32. With no
            // usage object the tokens keep the ParsedChatResponse defaults.
            result.PromptTokens = usageProp.TryGetProperty("promptTokens", out var promptTokens) ? promptTokens.GetInt32() : 0;
            result.CompletionTokens = usageProp.TryGetProperty("completionTokens", out var completionTokens) ? completionTokens.GetInt32() : 0;
            result.TotalTokens = usageProp.TryGetProperty("totalTokens", out var totalTokens) ? totalTokens.GetInt32() : 0;
        }

        return result;
    }

    private static bool IsForbidden(HttpRequestException ex)
        => ex.Message.Contains("403") || ex.Message.IndexOf("Forbidden", StringComparison.OrdinalIgnoreCase) >= 0;

    private ProxyChatResponse ClassifyForbiddenResponse(HttpRequestException ex)
    {
        var message = ex.Message;

        // Only a 403 that mentions exhaustion becomes an in-band answer. Any other 403 surfaces as
        // Unauthorized-style failure text.
        if (message.IndexOf("exhausted", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // String path, for transports that throw instead of returning the
            // response; the HTTP path reads energyState from the response
            // instead.
            EnergyStateReceived?.Invoke("Exhausted", "0");

            return new ProxyChatResponse
            {
                Content = "I've run out of energy for now. Please try again later.",
                Model = _deploymentName,
                IsEnergyExhausted = true
            };
        }

        _logger.LogWarning("Chat endpoint returned 403 (non-energy), message {Length} chars", message.Length);
        throw Failure(HttpStatusCode.Forbidden, null, ex);
    }

    private async Task<ProxyChatResponse?> ClassifyForbiddenResponseAsync(
        HttpResponseMessage response,
        string? energyStateHeader = null,
        DateTimeOffset? energyResetsAtHeader = null)
    {
        var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        response.Dispose();

        if (!string.IsNullOrEmpty(responseBody)
            && responseBody.IndexOf("exhausted", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            var (bodyEnergyState, bodyResetsAt) = TryParseEnergyFromBody(responseBody);
            // Falls back to the literal "Exhausted" when neither the body nor a header named a
            // state.
            var finalEnergyState = bodyEnergyState ?? energyStateHeader ?? "Exhausted";
            var finalResetsAt = bodyResetsAt ?? energyResetsAtHeader;

            EnergyStateReceived?.Invoke(finalEnergyState, "0");
            if (finalResetsAt is not null)
                EnergyReplenishingAt?.Invoke(finalResetsAt);

            return new ProxyChatResponse
            {
                Content = "I've run out of energy for now. Please try again later.",
                Model = _deploymentName,
                IsEnergyExhausted = true,
                EnergyState = finalEnergyState,
                EnergyResetsAt = finalResetsAt
            };
        }

        _logger.LogWarning("Chat endpoint returned 403 (non-energy), body {Length} chars", responseBody?.Length ?? 0);
        LogBodyAtDebug("Chat endpoint 403", responseBody);
        throw Failure(HttpStatusCode.Forbidden, null, null);
    }

    // Energy fields read from a 403 body; the body value wins over the header.
    private static (string? energyState, DateTimeOffset? resetsAt) TryParseEnergyFromBody(
        string responseBody)
    {
        try
        {
            using var doc = JsonDocument.Parse(responseBody);
            var root = doc.RootElement;
            var energyState = root.TryGetProperty("energyState", out var es)
                ? es.GetString()
                : null;
            var resetsAt = TryReadDateTimeOffsetFromJson(root, "energyResetsAt");
            return (energyState, resetsAt);
        }
        catch (JsonException)
        {
            // A body that mentions exhaustion but is not JSON still classifies as exhausted; only
            // the detail fields are lost.
            return (null, null);
        }
    }

    private (string? energyStateHeader, DateTimeOffset? energyResetsAt) ExtractEnergyHeaders(
        HttpResponseMessage response)
    {
        string? energyStateHeader = null;

        // Raises EnergyStateReceived as a side effect, once per response that carries the header,
        // including 403s and tool-loop hops.
        if (response.Headers.TryGetValues("X-Energy-State", out var stateVals))
        {
            energyStateHeader = stateVals.FirstOrDefault();
            string? energyLevel = null;
            if (response.Headers.TryGetValues("X-Energy-Level", out var levelVals))
                energyLevel = levelVals.FirstOrDefault();

            if (energyStateHeader is not null)
                EnergyStateReceived?.Invoke(energyStateHeader, energyLevel);
        }

        DateTimeOffset? energyResetsAt = null;
        if (response.Headers.TryGetValues("X-Energy-Resets-At", out var resetVals))
            energyResetsAt = TryParseTimestamp(resetVals.FirstOrDefault());

        return (energyStateHeader, energyResetsAt);
    }

    private void LogRequestEstimate(string prompt, IList<ProxyChatMessage> history, string requestType)
    {
        // Returns before walking the history, so a long history with images costs nothing unless
        // debug logging is on.
        if (!_logger.IsEnabled(LogLevel.Debug))
            return;

        var promptLength = prompt.Length;
        var historyLength = 0;
        long imageLength = 0;
        var imageCount = 0;

        foreach (var msg in history)
        {
            historyLength += msg.Content?.Length ?? 0;
            if (msg.ContentParts is null) continue;
            foreach (var part in msg.ContentParts)
            {
                if (part is null) continue;
                if (part.Text is { } t) { historyLength += t.Length; continue; }
                if (part.ImageBase64 is { } b) { imageLength += b.Length; imageCount++; }
            }
        }

        // A rough four-characters-per-token estimate: 400 characters of prompt plus history log as
        // about 100 tokens. Image data is left out of it.
        var estimatedTokens = (promptLength + historyLength) / 4;

        _logger.LogDebug(
            "{RequestType} — prompt: {PromptChars} chars, history: {HistoryCount} msgs (~{EstimatedTokens} tokens), " +
            "images: {ImageCount} (~{ImageKiB} KiB base64)",
            requestType, promptLength, history.Count, estimatedTokens, imageCount, imageLength / 1024);
    }

    public void Dispose()
    {
    }
}
