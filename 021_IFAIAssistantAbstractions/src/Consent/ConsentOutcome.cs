namespace IF.AI.Assistant.Abstractions.Consent;

/// <summary>
/// Result of a consent request.
/// </summary>
public enum ConsentOutcome
{
	/// <summary>The request was allowed.</summary>
	Allow = 0,

	/// <summary>The request was denied; the fallback path is kept.</summary>
	DenyKeepFallback = 1,

	/// <summary>The request was denied; the operation is skipped.</summary>
	DenySkip = 2,
}
