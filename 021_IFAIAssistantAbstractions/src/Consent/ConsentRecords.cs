namespace IF.AI.Assistant.Abstractions.Consent;

/// <summary>What the user decided about a consent request.</summary>
public sealed record ConsentDecision
{
	public ConsentOutcome Outcome { get; init; }

	public ConsentGrantScope GrantScope { get; init; }

	/// <summary>A refusal; with <paramref name="remember"/> it holds beyond the session.</summary>
	public static ConsentDecision DenySkip(bool remember) => new()
	{
		Outcome = ConsentOutcome.DenySkip,
		GrantScope = remember ? ConsentGrantScope.PersonalUser : ConsentGrantScope.Session,
	};
}

/// <summary>A request for the user's consent to one capability.</summary>
public sealed record ConsentRequest
{
	public string CapabilityId { get; init; } = string.Empty;

	public ConsentCategory Category { get; init; }

	public string Purpose { get; init; } = string.Empty;

	public string? PayloadPreview { get; init; }

	/// <summary>Gets the key the grant is stored under (e.g. the workspace path).</summary>
	public string GrantScope { get; init; } = string.Empty;

	public ConsentTtl TtlHint { get; init; } = ConsentTtl.Default;
}

/// <summary>How long a grant should last; a session grant has no stored duration.</summary>
public sealed record ConsentTtl(TimeSpan Duration, bool IsSession = false)
{
	public static ConsentTtl Default { get; } = new(TimeSpan.FromDays(90));
}
