namespace IF.AI.Assistant.Abstractions.Directives;

/// <summary>
/// Completes a deferred directive.
/// </summary>
public interface IDeferralToken
{
	/// <summary>Marks the deferred directive as honored.</summary>
	void Honored();

	/// <summary>Marks the deferred directive as cancelled.</summary>
	void Cancelled(string reason);
}
