using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.Consent;

namespace IF.AI.Assistant.Core.Consent;

/// <summary>
/// Fail-safe consent broker used when no real channel is configured.
/// Denies the request (Skip) rather than auto-approving — so a host that
/// constructs a DeferredToolHandler without providing a broker cannot
/// accidentally grant arbitrary consent at runtime. Mirrors the shape of
/// <see cref="NullSecurityValidator"/>.
/// </summary>
public sealed class NullConsentBroker : IConsentBroker
{
    /// <summary>Singleton default instance. Use this in DI rather than `new`.</summary>
    public static readonly NullConsentBroker Instance = new();

    /// <inheritdoc />
    public Task<ConsentDecision> RequestConsentAsync(
        ConsentRequest request,
        CancellationToken cancellationToken = default)
    {
        // Always deny — never silently approve. Callers who want a real
        // channel pass an actual IConsentBroker implementation.
        return Task.FromResult(ConsentDecision.DenySkip(remember: false));
    }
}
