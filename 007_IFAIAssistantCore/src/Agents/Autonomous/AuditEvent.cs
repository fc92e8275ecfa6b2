using System;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// One structured entry appended to the per-invocation sink for a coding-agent tool call.
/// Consent / execute / result events: the full (unredacted) parameters, the
/// originating <see cref="InvocationOrigin"/>, and the consent decision are preserved verbatim —
/// redaction happens only at the approval prompt, never here.
/// </summary>
public sealed record AuditEvent
{
    /// <summary>UTC timestamp of the event.</summary>
    public required DateTimeOffset Timestamp { get; init; }

    /// <summary>Full namespaced tool name (e.g. <c>coding.read_file</c>).</summary>
    public required string ToolName { get; init; }

    /// <summary>Verbatim, JSON-serialised parameters — NOT redacted.</summary>
    public required string FullParameters { get; init; }

    /// <summary>Where the invocation originated.</summary>
    public required InvocationOrigin Origin { get; init; }

    /// <summary>The user/policy consent decision.</summary>
    public required AuditDecision Decision { get; init; }

    /// <summary>
    /// The underlying user identity on a user decision; the agent name on an agent-trust
    /// decision; empty on an originating-user auto-approval.
    /// </summary>
    public required string ApproverIdentity { get; init; }

    /// <summary>Same id as the <c>ToolExecutionRequest.CorrelationId</c>.</summary>
    public required Guid CorrelationId { get; init; }
}
