namespace IF.AI.Assistant.Abstractions.Consent;

/// <summary>
/// Asks the user for consent and returns the decision.
/// </summary>
public interface IConsentBroker
{
	/// <summary>Requests consent for the given request.</summary>
	Task<ConsentDecision> RequestConsentAsync(ConsentRequest request, CancellationToken cancellationToken = default);
}
