namespace IF.AI.Assistant.Abstractions.Consent;

/// <summary>
/// How long a granted consent lasts.
/// </summary>
public enum ConsentGrantScope
{
	/// <summary>Valid for the current session only.</summary>
	Session = 0,

	/// <summary>Valid for the user beyond the current session.</summary>
	PersonalUser = 1,
}
