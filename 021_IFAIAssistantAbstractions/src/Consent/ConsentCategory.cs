namespace IF.AI.Assistant.Abstractions.Consent;

/// <summary>
/// Kind of capability a consent request covers.
/// </summary>
public enum ConsentCategory
{
	/// <summary>Storing or reading user memory.</summary>
	Memory = 0,

	/// <summary>Sending data over the network.</summary>
	NetworkEgress = 1,

	/// <summary>Accessing credentials.</summary>
	CredentialAccess = 2,

	/// <summary>Localization.</summary>
	Localization = 3,

	/// <summary>Any other category.</summary>
	Other = 99,
}
