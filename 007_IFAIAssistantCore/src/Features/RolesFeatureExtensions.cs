/*
 * Registers five role hats as IHat singletons, plus a hat rack built from every registered IHat,
 * including any a host adds, and an optional state persister.
 */
namespace IF.AI.Assistant.Core.Features;

using Microsoft.Extensions.DependencyInjection;

public static class RolesFeatureExtensions
{
    public static IServiceCollection AddRoles(this IServiceCollection services)
    {
        services.AddSingleton<IF.AI.Assistant.Abstractions.Roles.IHat, Roles.Hats.ResearcherHat>();
        services.AddSingleton<IF.AI.Assistant.Abstractions.Roles.IHat, Roles.Hats.CoderHat>();
        services.AddSingleton<IF.AI.Assistant.Abstractions.Roles.IHat, Roles.Hats.ArchitectHat>();
        services.AddSingleton<IF.AI.Assistant.Abstractions.Roles.IHat, Roles.Hats.ReviewerHat>();
        services.AddSingleton<IF.AI.Assistant.Abstractions.Roles.IHat, Roles.Hats.SecurityHat>();

        services.AddSingleton<IF.AI.Assistant.Abstractions.Roles.IHatRack>(sp =>
        {
            // This runs when the rack is first requested, so hats registered after AddRoles but
            // before the provider is built are included too.
            var hats = sp.GetServices<IF.AI.Assistant.Abstractions.Roles.IHat>();
            // GetService is used rather than GetRequiredService, so the rack receives null when no
            // persister is registered.
            var persister = sp.GetService<IF.AI.Assistant.Abstractions.Roles.IHatStatePersister>();
            return new Roles.HatRack(hats, persister);
        });

        return services;
    }
}
