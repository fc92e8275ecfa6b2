namespace IF.AI.Assistant.Abstractions.Directives;

/// <summary>
/// How a shell responded to a directive.
/// </summary>
public enum DirectiveOutcomeKind
{
	/// <summary>The directive was carried out.</summary>
	Honored = 0,

	/// <summary>The directive was deferred.</summary>
	Deferred = 1,

	/// <summary>The directive was refused.</summary>
	Refused = 2,
}
