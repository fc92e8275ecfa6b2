using System;
using Microsoft.Extensions.DependencyInjection;
using IF.Assistant.Abstractions.Personality;

namespace IF.Assistant.Integration.ThirdParty;

/// <summary>Service-collection extensions for the third-party-instructions pass.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the <see cref="VendorInstructionSource"/> as a singleton and configures
    /// <see cref="ThirdPartyInstructionOptions"/>.
    /// </summary>
    public static IServiceCollection AddThirdPartyInstructions(
        this IServiceCollection services,
        Action<ThirdPartyInstructionOptions>? configure = null)
    {
        if (services is null) throw new ArgumentNullException(nameof(services));

        var options = new ThirdPartyInstructionOptions();
        // The callback runs once here, at registration, so later edits to the options object are
        // still seen by the singleton.
        configure?.Invoke(options);
        // Registered as an instance, so every resolution of the source shares this one options
        // object.
        services.AddSingleton(options);
        services.AddSingleton<IVendorInstructionSource, VendorInstructionSource>();
        return services;
    }
}
