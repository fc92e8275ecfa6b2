namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Enumeration of possible response sources in the PSIA pipeline.
/// Used for telemetry, cost analysis, and debugging.
/// </summary>
public enum ResponseSource
{
	/// <summary>
	/// Response handled locally by Llama 3.2 1B (Local Brain).
	/// Cost: Free, Latency: Fast (&lt;200ms)
	/// </summary>
	LocalBrain,

	/// <summary>
	/// Response from cloud assistant (Phi-3.5/GPT-4) processing a prompt.
	/// Cost: $0.10-0.30, Latency: Medium (~500ms)
	/// </summary>
	CloudBrain,

	/// <summary>
	/// Legacy value retained on the enum but no longer produced by the
	/// request pipeline since the response cache was removed.
	/// Marked Obsolete so callers that pattern-match on it get a
	/// compile-time signal that the value is dead; the enum keeps the
	/// slot reserved so any persisted records (audit logs, hourglass
	/// telemetry, downstream consumers) keep deserializing without
	/// silently mislabelling someone else's value.
	/// </summary>
	[Obsolete("Never produced; the response cache was removed. See SP-069 REQ-SP069-051.")]
	Cache,

	/// <summary>
	/// Response from a Sovereign tool execution (e.g., task extraction).
	/// Cost: Free, Latency: Fast (deterministic)
	/// </summary>
	Tool,

	/// <summary>
	/// System fallback message (error or timeout).
	/// Cost: Free, Latency: Instant
	/// </summary>
	Fallback,
	Query,
}
