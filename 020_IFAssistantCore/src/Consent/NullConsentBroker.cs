using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions.Consent;

namespace IF.Assistant.Core.Consent;

/// <summary>
/// Minimum-viable <see cref="IConsentBroker"/> for hosts that have not yet built a real
/// consent UX (Article 5 §5.7). Every request denies — there is no grant prompt backing
/// this implementation, so any consent-gated capability fails closed and the caller's
/// decline path runs.
/// </summary>
/// <remarks>
/// Returns the skip shape via <see cref="ConsentDecision.DenySkip"/>. No I/O, no audit emission.
/// </remarks>
public sealed class NullConsentBroker : IConsentBroker
{
    /// <summary>Singleton instance — stateless, safe for concurrent use.</summary>
    public static readonly NullConsentBroker Instance = new();

    /// <inheritdoc />
    public Task<ConsentDecision> RequestConsentAsync(
        ConsentRequest request,
        CancellationToken cancellationToken = default)
        => Task.FromResult(ConsentDecision.DenySkip(false));
}
