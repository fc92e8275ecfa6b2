namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Categorises why a backend invocation failed at the transport / provider
/// layer, independently of the user's prompt. Retry decorators use this
/// classification to decide whether to retry locally, demote to a lower
/// tier, or surface the failure to the caller immediately.
/// </summary>
public enum BackendFailureReason
{
	/// <summary>The failure did not fit any known category.</summary>
	Unknown,

	/// <summary>The backend is temporarily unavailable (network, 5xx, model offline).
	/// Demotion to a lower tier may help.</summary>
	Unavailable,

	/// <summary>The backend hit a provider rate limit. Demotion to a lower tier
	/// or falling back to cloud may help.</summary>
	RateLimited,

	/// <summary>The API key or credentials were rejected. Retrying is pointless;
	/// surface the failure for reconfiguration.</summary>
	NotAuthorized,

	/// <summary>The backend refused the request (content filter, safety policy).
	/// Retrying identical input is pointless.</summary>
	Rejected,
}
