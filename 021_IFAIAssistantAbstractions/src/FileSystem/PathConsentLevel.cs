namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// How long consent for a path lasts.
/// </summary>
public enum PathConsentLevel
{
	/// <summary>Current session only.</summary>
	SessionOnly = 0,

	/// <summary>Persisted across sessions.</summary>
	Persistent = 1,
	OneTime = 2,
}
