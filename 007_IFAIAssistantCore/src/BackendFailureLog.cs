using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using IF.AI.Assistant.Abstractions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Builds a backend failure-log entry: the failed call's status, error code, and
/// transient flag, paired with neighborhood evidence (attempt, backend, model,
/// tier, latency) so a 400 tells an operator what the request actually looked
/// like.
/// </summary>
/// <remarks>
/// The entry is split on purpose. The triage fields ride as structured message
/// tokens, and everything a console needs to attribute the failure:
/// <list type="bullet">
/// <item><description><c>FailureId</c> — a per-failed-call id repeated across every
/// retry attempt, so one query returns a call's entire funnel.</description></item>
/// <item><description><c>ExceptionTypes</c> — the <c>InnerException</c> chain
/// outermost-first, carried as a field rather than buried in the exception blob.
/// The type that separates a deliberate gate from a real error is often the inner
/// one.</description></item>
/// <item><description><c>ProviderRequestId</c> — lifted defensively off the
/// exception and its chain: read by name (<c>RequestId</c>) and through
/// <c>GetRawResponse().Headers</c>, never typed against a provider SDK, which this
/// assembly does not reference. <c>none</c> when nothing surfaces one.</description></item>
/// <item><description><c>Backend</c> — the runtime type name of the backend.</description></item>
/// <item><description><c>Model</c> — the model name that request targeted, with
/// control characters stripped and truncated.</description></item>
/// <item><description><c>Tier</c>, <c>ContextWindowTokens</c> — the tier this
/// candidate was drawn from, and the tier's effective window, which together make
/// an oversized 400 self-explanatory.
/// </description></item>
/// </list>
/// <para>
/// The entry also carries the e2e latency and token estimates of the prompt and
/// history. A second, debug-level entry carries the exception itself under the
/// same failure id.
/// </para>
/// </remarks>
internal static class BackendFailureLog
{
    /// <summary>
    /// Response headers a provider is known to carry a request id in, tried in order.
    /// </summary>
    private static readonly string[] RequestIdHeaders =
    {
        "x-request-id", "apim-request-id", "request-id", "x-ms-request-id"
    };

    /// <summary>
    /// Cap on <see cref="ModelName"/>.
    /// </summary>
    /// <remarks>
    /// Requested models are deployment names or endpoint IDs in practice — short
    /// and operator-controlled — but this is a configured string riding as a
    /// structured log field, so it is bounded like the rest of the entry.
    /// </remarks>
    private const int MaxModelNameLength = 100;

    /// <summary>Generates the id shared by every attempt of one failed call.</summary>
    public static string NewFailureId() => Guid.NewGuid().ToString("N").Substring(0, 12);

    /// <summary>
    /// Emits two entries under one failure id: an error-level entry with only structured fields,
    /// and a debug-level entry carrying the exception. A null history counts as zero history
    /// tokens, and an absent status, code, request id, backend or tier is logged as "none" so every
    /// token is always filled.
    /// </summary>
    public static void Write(
        ILogger logger,
        Exception exception,
        string path,
        string failureId,
        int attempt,
        IAssistantBackend? backend,
        OperationTier? tier,
        string prompt,
        IReadOnlyList<ChatMessage> history,
        int? contextWindowTokens,
        long latencyMs)
    {
        // A non-AssistantException is converted first so status, code, transient flag and reason
        // come from one shape whichever provider threw.
        var failure = exception as AssistantException
                      ?? AssistantException.FromApiException(exception);

        // Structured triage fields first, so a log console can index them.
        logger.LogError(
            "{Path} backend call failed (failure {FailureId}, attempt {Attempt}): status {StatusCode}, " +
            "code {ErrorCode}, transient {Transient}, reason {Reason}, exception {ExceptionTypes}, " +
            "provider request id {ProviderRequestId}, backend {Backend}, model {Model}, " +
            "tier {Tier}, " +
            "latency {LatencyMs} ms, prompt ~{PromptTokens} tokens, history ~{HistoryTokens} tokens, " +
            "context window {ContextWindowTokens} tokens",
            path,
            failureId,
            attempt,
            // Prefer the status the exception carries; fall back to the raw exception
            // only when it does not.
            failure.StatusCode?.ToString(CultureInfo.InvariantCulture) ?? ReadStatusCode(exception)?.ToString(CultureInfo.InvariantCulture) ?? "none",
            failure.ErrorCode ?? "none",
            failure.IsTransient,
            failure.Reason,
            ExceptionTypes(exception),
            ReadRequestId(exception) ?? "none",
            backend?.GetType().Name ?? "none",
            ModelName(backend),
            tier?.ToString() ?? "none",
            latencyMs,
            TokenEstimator.EstimateTokens(prompt),
            history != null ? history.Sum(m => TokenEstimator.EstimateTokens(m.Content)) : 0,
            contextWindowTokens?.ToString(CultureInfo.InvariantCulture) ?? "unset");
 
        // The exception object goes only to the debug entry, so error-level sinks get the indexed
        // fields without the stack trace; the shared failure id joins the two.
        logger.LogDebug(exception, "{Path} backend failure {FailureId} detail", path, failureId);
    }

    /// <summary>
    /// The runtime type name of every exception in the chain, outermost first,
    /// joined by <c>" &lt;- "</c>.
    /// </summary>
    /// <remarks>
    /// Capped at five entries. A real chain is two or three deep — the backend's
    /// own wrapper around the SDK's <c>AggregateException</c> around the transport
    /// error — and an unbounded walk over a pathological, self-referencing chain
    /// would turn triage logging into a liability of its own.
    /// </remarks>
    internal static string ExceptionTypes(Exception exception)
    {
        // At most five names are collected, so a self-referencing InnerException chain still ends;
        // an exception four wrappers deep reads as "A <- B <- C <- D <- E".
        var names = new List<string>();
        for (var current = exception; current != null && names.Count < 5; current = current.InnerException)
        {
            names.Add(current.GetType().Name);
        }

        return string.Join(" <- ", names);
    }

    /// <summary>
    /// The requested model, for the log.
    /// </summary>
    /// <remarks>
    /// This is the value the backend carries — it is what the request was built
    /// from, not what the provider answered with. It is the field that tells two
    /// deployments behind one endpoint apart.
    /// </remarks>
    internal static string ModelName(IAssistantBackend? backend)
    {
        // The backend's ModelName is a call into backend code, so it is guarded; any exception it
        // throws yields "unknown" rather than escaping the logging path.
        string? raw;
        try
        {
            raw = (backend as IModelNamedBackend)?.ModelName;
        }
        catch (Exception)
        {
            // A failure log must never fail the failure it is describing.
            return "unknown";
        }

        // Null, empty or whitespace-only names, and a missing backend, all read as "none".
        if (string.IsNullOrWhiteSpace(raw))
        {
            return "none";
        }

        // This is a configured string, so unlike the exception text it is trusted
        // not to be a payload — but it is cheap insurance at a real boundary: it is
        // bounded and made single-line like the rest of the entry, which deployment
        // names and endpoint IDs are in practice anyway.
        var redacted = new string(raw.Where(c => !char.IsControl(c)).Take(MaxModelNameLength).ToArray());
        // A name made only of control characters is empty after stripping and also reads as
        // "none". A 250-character name is cut to the first 100 non-control characters.
        return redacted.Length == 0 ? "none" : redacted;
    }

    /// <summary>The cross-SDK convention for an HTTP status, read by name.</summary>
    private const string StatusCodePropertyName = "StatusCode";

    /// <summary>
    /// The alternative status accessor some SDKs expose, read by name as well.
    /// </summary>
    private const string StatusPropertyName = "Status";

    /// <summary>
    /// Walks the exception chain for a status-like property (<c>StatusCode</c> or
    /// <c>Status</c>), read by reflection.
    /// </summary>
    /// <returns>The HTTP status, or <c>null</c> when nothing surfaces one.</returns>
    internal static int? ReadStatusCode(Exception exception)
    {
        // The outermost exception is checked first, and within each exception StatusCode is tried
        // before Status, so the first usable value wins.
        for (var current = exception; current != null; current = current.InnerException)
        {
            foreach (var name in new[] { StatusCodePropertyName, StatusPropertyName })
            {
                try
                {
                    var property = current.GetType().GetProperty(name);
                    switch (property?.GetValue(current))
                    {
                        // Only positive ints count; a zero or negative Status property is treated
                        // as no status and the walk goes on.
                        case int code when code > 0:
                            return code;
                        case HttpStatusCode http:
                            // An HttpStatusCode enum is returned as its numeric value, for example
                            // NotFound as 404. Values of any other type are skipped.
                            return (int)http;
                    }
                }
                catch (Exception ex) when (ex is TargetInvocationException or InvalidOperationException)
                {
                    // An accessor that throws is no evidence — try the rest of the chain.
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The provider request id the call surfaced, or <c>null</c> when nothing does.
    /// </summary>
    /// <remarks>
    /// Read defensively, for the reason the status is: the backend names SDK types
    /// its assembly does not reference. Every piece is therefore optional.
    /// <para>
    /// A top-level <c>RequestId</c> wins when one is set. Otherwise the walk falls
    /// back to the headers of the response returned by <c>GetRawResponse()</c>,
    /// trying each of <see cref="RequestIdHeaders"/> in order.
    /// </para>
    /// <para>
    /// A heuristic surface, not a contract: neither location is pinned, which is what
    /// the reflection is for. An absent id is itself the finding.
    /// </para>
    /// </remarks>
    internal static string? ReadRequestId(Exception exception)
    {
        // Each exception in the chain is checked in turn; a failure to read one link moves on to
        // its InnerException instead of giving up.
        for (var current = exception; current != null; current = current.InnerException)
        {
            try
            {
                // Top-level property first.
                if (current.GetType().GetProperty("RequestId")?.GetValue(current) is string direct
                    && !string.IsNullOrWhiteSpace(direct))
                {
                    return direct;
                }

                // Only a parameterless GetRawResponse is looked up, so an overload that takes
                // arguments is never invoked. A null response or missing Headers property leaves
                // tryGetValue null.
                var response = current.GetType().GetMethod("GetRawResponse", Type.EmptyTypes)
                    ?.Invoke(current, null);
                var headers = response?.GetType().GetProperty("Headers")?.GetValue(response);
                var tryGetValue = headers?.GetType().GetMethod(
                    "TryGetValue",
                    new[] { typeof(string), typeof(string).MakeByRefType() });
                // Without a TryGetValue(string, out string) on the headers there is nothing to
                // read on this link, so the walk moves to the inner exception.
                if (tryGetValue is null)
                {
                    continue;
                }

                // The first header that answers, not the first name that exists.
                foreach (var name in RequestIdHeaders)
                {
                    // The second slot receives the out parameter after Invoke, which is why the
                    // value is read back from args[1].
                    var args = new object?[] { name, null };
                    if (tryGetValue.Invoke(headers, args) is true
                        && args[1] is string value
                        && !string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }
                }
            }
            catch (Exception ex) when (ex is TargetInvocationException or InvalidOperationException or AmbiguousMatchException)
            {
                // An accessor that throws is no evidence — try the rest of the chain.
            }
        }

        return null;
    }
}
