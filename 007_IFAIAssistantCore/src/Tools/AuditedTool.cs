using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Decorator that emits a <see cref="ToolResultAuditEvent"/> after every tool
/// execution, capturing the parameters, outcome, duration and correlation id.
/// It forwards everything to the inner tool compile-time (no reflection), so a
/// producer registering it for the audit sink never forgets to specialize — the
/// chat chain already gets that specialization for free through
/// <see cref="LoggingTool"/>.
///
/// Two axes widen the inherited interface surface:
/// - <see cref="IToolWithActionSummary"/> + <see cref="IUntrustedOutput"/> (injected
///   web/MCP/channel output) → <see cref="AuditedUntrustedSummaryTool"/>
/// - <see cref="IUntrustedOutput"/> alone → <see cref="AuditedUntrustedTool"/>
/// - <see cref="IToolWithActionSummary"/> alone → <see cref="AuditedSummaryTool"/>
///
/// Sink failures stay bounded: they are logged and never change the tool's outcome.
///
/// MUST wrap <c>ApprovalGuardedTool</c>, NOT sit inside it: wrapping the guard lets
/// this audit the real allow/deny outcome (or the already-injection-tagged output of
/// a denied URL fetch) and inherit <see cref="LoggingTool"/>'s security traces.
/// RULE: register INSIDE the ChatStream* arm, OUTSIDE the
/// ContextEngineeringFactory.Wrap guard-inner branches — parity with LoggingTool.
/// </summary>
internal class AuditedTool : ITool
{
    /// <summary>Cap on captured parameter/summary previews to bound payload size.</summary>
    private const int PreviewLimit = 500;

    /// <summary>
    /// Protected so the sealed variants can forward GetActionSummary to the inner tool.
    /// </summary>
    protected readonly ITool _inner;
    private readonly IToolResultAuditSink _sink;
    private readonly ILogger _logger;

    /// <summary>
    /// Protected so that construction goes through Create, which keeps the inner tool's marker
    /// interfaces.
    /// </summary>
    protected AuditedTool(ITool inner, IToolResultAuditSink sink, ILogger? logger = null)
    {
        _inner = inner;
        _sink = sink;
        _logger = logger ?? NullLogger.Instance;
    }

    /// <summary>
    /// Picks the four-way compile-time variant setup (like
    /// <see cref="ApprovalGuardedTool.Create"/>) so a wrapped tool still satisfies
    /// <c>is IUntrustedOutput</c>/<c>is IToolWithActionSummary</c> pattern matches
    /// downstream — a plain <see cref="ITool"/> subclass does not inherit the inner's marker
    /// interfaces and would silently lose the running-tool-output guardrail.
    /// Wrap OUTERMOST at registration, after the security decorators.
    /// </summary>
    public static AuditedTool Create(ITool inner, IToolResultAuditSink sink, ILogger? logger = null) =>
        (inner is IUntrustedOutput, inner is IToolWithActionSummary) switch
        {
            (true, true) => new AuditedUntrustedSummaryTool(inner, sink, logger),
            (true, false) => new AuditedUntrustedTool(inner, sink, logger),
            (false, true) => new AuditedSummaryTool(inner, sink, logger),
            (false, false) => new AuditedTool(inner, sink, logger)
        };

    internal IToolResultAuditSink Sink => _sink;

    public string Name => _inner.Name;
    public string Description => _inner.Description;
    public Type ParameterType => _inner.ParameterType;

    public async Task<ToolResult> ExecuteAsync(object? parameters, CancellationToken cancellationToken = default)
    {
        var started = System.Diagnostics.Stopwatch.StartNew();
        // A fresh id per call ties this event to this one execution only.
        var correlationId = Guid.NewGuid();

        try
        {
            // ConfigureAwait(false) means the event is emitted without returning to the caller's
            // context.
            var result = await _inner.ExecuteAsync(parameters, cancellationToken).ConfigureAwait(false);
            await EmitAsync(new ToolResultAuditEvent
            {
                Timestamp = DateTimeOffset.UtcNow,
                ToolName = _inner.Name,
                Origin = Core.Agents.Autonomous.InvocationContext.Current,
                Succeeded = result.IsSuccess,
                Summary = Truncate(result.IsSuccess ? result.Value?.ToString() : result.Error),
                Parameters = Truncate(Serialize(parameters)),
                Duration = started.Elapsed,
                CorrelationId = correlationId
            }, cancellationToken).ConfigureAwait(false);
            return result;
        }
        catch (Exception ex)
        {
            // CancellationToken.None lets the audit of a cancelled or faulted call still be
            // written.
            await EmitAsync(new ToolResultAuditEvent
            {
                Timestamp = DateTimeOffset.UtcNow,
                ToolName = _inner.Name,
                Origin = Core.Agents.Autonomous.InvocationContext.Current,
                Succeeded = false,
                Summary = Truncate(ex.Message),
                Parameters = Truncate(Serialize(parameters)),
                Duration = started.Elapsed,
                ExceptionType = ex.GetType().Name,
                CorrelationId = correlationId
            }, CancellationToken.None).ConfigureAwait(false);
            // The original exception is rethrown unchanged after auditing, so auditing never
            // swallows errors.
            throw;
        }
    }

    private async Task EmitAsync(ToolResultAuditEvent auditEvent, CancellationToken cancellationToken)
    {
        try
        {
            // A sink failure is logged and not rethrown, so the tool's result or exception reaches
            // the caller unchanged.
            await _sink.EmitAsync(auditEvent, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A failing sink must never change the tool's outcome.
            _logger.LogWarning(ex, "Tool-result audit sink failed for '{Tool}'; continuing.", auditEvent.ToolName);
        }
    }

    private static string? Serialize(object? parameters)
    {
        if (parameters is null) return null;
        // Unlike the approval preview, nulls are serialized here, so the audit records the full
        // parameter shape.
        try { return System.Text.Json.JsonSerializer.Serialize(parameters, new System.Text.Json.JsonSerializerOptions { WriteIndented = false }); }
        catch { return parameters.ToString(); }
    }

    /// <summary>
    /// The 500-character cap can cut through a surrogate pair; the ellipsis marks a cut value.
    /// </summary>
    private static string? Truncate(string? value) =>
        value is null ? null
        : value.Length <= PreviewLimit ? value
        : value[..PreviewLimit] + "...";
}

internal sealed class AuditedSummaryTool : AuditedTool, IToolWithActionSummary
{
    public AuditedSummaryTool(ITool inner, IToolResultAuditSink sink, ILogger? logger = null) : base(inner, sink, logger) { }

    public AssistantAction? GetActionSummary(object? parameters, ToolResult result) =>
        ((IToolWithActionSummary)_inner).GetActionSummary(parameters, result);
}

internal sealed class AuditedUntrustedTool : AuditedTool, IUntrustedOutput
{
    public AuditedUntrustedTool(ITool inner, IToolResultAuditSink sink, ILogger? logger = null) : base(inner, sink, logger) { }
}

internal sealed class AuditedUntrustedSummaryTool : AuditedTool, IToolWithActionSummary, IUntrustedOutput
{
    public AuditedUntrustedSummaryTool(ITool inner, IToolResultAuditSink sink, ILogger? logger = null) : base(inner, sink, logger) { }

    public AssistantAction? GetActionSummary(object? parameters, ToolResult result) =>
        ((IToolWithActionSummary)_inner).GetActionSummary(parameters, result);
}
