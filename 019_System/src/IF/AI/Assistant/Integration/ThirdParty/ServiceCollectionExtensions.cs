using System;
using Microsoft.Extensions.DependencyInjection;
using IF.AI.Assistant.Abstractions.Personality;

namespace IF.AI.Assistant.Integration.ThirdParty;

/// <summary>
/// Registers the foreign-instruction importer (discover-only). Kept in its own assembly so consumers opt in.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="VendorInstructionSource"/> as the IVendorInstructionSource and its
    /// ThirdPartyInstructionOptions.
    /// </summary>
    public static IServiceCollection AddThirdPartyInstructions(this IServiceCollection services,
                                                               Action<ThirdPartyInstructionOptions>?configure = null)
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // Options are built once here and shared by the singleton importer; configure runs before
        // registration, so later edits still reach it by reference.
        var options = new ThirdPartyInstructionOptions();

        configure?.Invoke(options);

        services.AddSingleton(options);
        services.AddSingleton<IVendorInstructionSource, VendorInstructionSource>();

        return services;
    }
}
