namespace IF.Assistant.Core.Agents.Workflow;

/// <summary>
/// Configuration for a human-in-the-loop gate node. Defines the description, timeout, and
/// policy for automatically resolving a gate when human approval times out.
/// </summary>
public sealed class GateConfig
{
    /// <summary>
    /// Human-readable description of what the human reviewer needs to assess
    /// (e.g., "Review the research findings for factual accuracy before synthesis").
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// Maximum time to wait for human approval before applying <see cref="TimeoutPolicy"/>.
    /// Defaults to 30 minutes.
    /// </summary>
    public TimeSpan Timeout { get; init; } = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Policy applied when the gate times out without receiving an explicit human decision.
    /// Defaults to <see cref="GateTimeoutPolicy.AutoApprove"/>.
    /// </summary>
    public GateTimeoutPolicy TimeoutPolicy { get; init; } = GateTimeoutPolicy.AutoApprove;
}
