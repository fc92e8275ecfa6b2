using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Core.Agents.Autonomous;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// One record per tool result consumed into the assistant's context.
    /// </summary>
    /// <remarks>
    /// The event says what a tool cost, not what answered it: name, origin, outcome, summary, arguments and
    /// timing. It carries no token count.
    /// </remarks>
    public sealed record ToolResultAuditEvent
    {
        /// <summary>UTC stamp taken when the result was consumed, not when the call was issued.</summary>
        public required DateTimeOffset Timestamp { get; init; }

        /// <summary>The tool's own name — the key a consumer reads latency by.</summary>
        public required string ToolName { get; init; }

        /// <summary>Whose decision the call was.</summary>
        public required InvocationOrigin Origin { get; init; }

        /// <summary>Whether the tool returned a result or raised.</summary>
        public required bool Succeeded { get; init; }

        /// <summary>What the result said happened.</summary>
        public required string Summary { get; init; }

        /// <summary>The sanitised arguments the call acted on, <see langword="null"/> when it carried none.</summary>
        public string? Parameters { get; init; }

        /// <summary>How long the call took, from issue to result.</summary>
        public TimeSpan Duration { get; init; }

        /// <summary>The exception type behind a failure, <see langword="null"/> for a success.</summary>
        public string? ExceptionType { get; init; }

        /// <summary>Correlation id so a consumer can thread the tool's own logging through this line.</summary>
        public Guid CorrelationId { get; init; }
    }

    /// <summary>
    /// Durable sink for <see cref="ToolResultAuditEvent"/> records.
    /// </summary>
    /// <remarks>
    /// Results may arrive concurrently, so an implementation must serialise its own writes.
    /// </remarks>
    public interface IToolResultAuditSink
    {
        /// <summary>
        /// This is called once per consumed result, possibly from several callers at once. The
        /// event's init-only properties are already set when it is passed in.
        /// </summary>
        Task EmitAsync(ToolResultAuditEvent auditEvent, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// The default sink, which discards every record, so no host is obliged to register one.
    /// </summary>
    public sealed class NullToolResultAuditSink : IToolResultAuditSink
    {
        /// <summary>
        /// One shared instance serves every host, since this sink holds no state.
        /// </summary>
        public static readonly NullToolResultAuditSink Instance = new();

        /// <summary>
        /// Returns an already completed task and never reads the event or the token, so emitting
        /// through this sink does no work.
        /// </summary>
        public Task EmitAsync(ToolResultAuditEvent auditEvent, CancellationToken cancellationToken = default)
            => Task.CompletedTask;
    }
}
