using System;
using System.IO;
using IF.AI.Assistant.Abstractions.Consent;
using IF.AI.Assistant.Core.Agents.Autonomous;
using IF.AI.Assistant.Core.Consent;
using IF.AI.Assistant.Core.Security;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Localization;

/// <summary>
/// DI surface for hosts: <see cref="WorkspaceLocalizationResolver"/>
/// behind the broker/audit seams.
/// </summary>
public static class WorkspaceLocalizationServiceExtensions
{
    /// <summary>
    /// Registers a singleton resolver backed by an <see cref="AuthenticatedConsentStore"/>.
    /// <paramref name="consentStorageDirectory"/> is the per-profile data directory the host
    /// already owns; the consent key is created there when the store is first resolved —
    /// "consent belongs to the user's own data directory". Injectable dependencies, all optional:
    /// <see cref="IConsentBroker"/> (a deny-everything <see cref="NullConsentBroker"/> when
    /// the host never wires one), <see cref="IAuditSink"/>, and
    /// <see cref="TraversalOptions"/> (budgets).
    /// </summary>
    public static IServiceCollection AddWorkspaceLocalization(
        this IServiceCollection services,
        string consentStorageDirectory,
        Action<TraversalOptions> configureTraversal = null!)
    {
        if (services is null) throw new ArgumentNullException(nameof(services));
        if (string.IsNullOrEmpty(consentStorageDirectory))
            throw new ArgumentException("consentStorageDirectory is required", nameof(consentStorageDirectory));

        // Options are built and configured once at registration time. TryAdd keeps any
        // TraversalOptions the host registered earlier, and in that case the configure callback
        // has no effect.
        var options = new TraversalOptions();
        configureTraversal?.Invoke(options);
        services.TryAddSingleton(options);

        // The factory runs on first resolution, so the key file is created lazily rather than when
        // services are registered.
        services.TryAddSingleton<AuthenticatedConsentStore>(sp =>
        {
            var loggerFactory = sp.GetService<ILoggerFactory>();
            byte[] key = ConsentKeyProvider.GetOrCreateKey(
                consentStorageDirectory, loggerFactory?.CreateLogger("IF.AI.Assistant.SP066.ConsentKey"));
            return new AuthenticatedConsentStore(
                Path.Combine(consentStorageDirectory, "localization-consent.json"),
                key,
                loggerFactory?.CreateLogger<AuthenticatedConsentStore>());
        });

        // Because every registration uses TryAdd, calling this method twice keeps the first
        // storage directory. A missing broker falls back to the deny-everything broker, and a
        // missing audit sink turns off auditing.
        services.TryAddSingleton(sp =>
            new WorkspaceLocalizationResolver(
                sp.GetService<IConsentBroker>() ?? NullConsentBroker.Instance,
                sp.GetService<AuthenticatedConsentStore>()!,
                sp.GetService<TraversalOptions>() ?? new TraversalOptions(),
                sp.GetService<ILoggerFactory>()?.CreateLogger<WorkspaceLocalizationResolver>(),
                sp.GetService<IAuditSink>()!));

        return services;
    }
}
