using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// No-op <see cref="IAuditSink"/> — discards every event. For deployments that deliberately
/// have no audit destination; every other deployment supplies a durable sink.
/// </summary>
public sealed class NullAuditSink : IAuditSink
{
    /// <summary>The shared instance.</summary>
    public static readonly NullAuditSink Instance = new();

    /// <inheritdoc />
    public Task EmitAsync(AuditEvent auditEvent, CancellationToken cancellationToken = default)
    {
        // Completes synchronously without touching the event or token, so awaiting callers never
        // wait, fail or see cancellation.
        return Task.CompletedTask;
    }
}
