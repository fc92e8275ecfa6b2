/*
 * Registers assistant features as singletons under both IAssistantFeature and their concrete type,
 * and runs their lifecycle from the built provider. Enabled features are initialized one at a time
 * in registration order, while every registered feature is disposed, whatever its IsEnabled value.
 */
namespace IF.AI.Assistant.Core.Features;

using System.Threading.Tasks;

using IF.AI.Assistant.Abstractions.Features;

using Microsoft.Extensions.DependencyInjection;

public static class FeatureExtensions
{
    public static IServiceCollection AddFeature<TFeature>(this IServiceCollection services)
        where TFeature : class, IAssistantFeature, new()
    {
        // The instance is created at registration time, so both registrations below return this
        // same object.
        var feature = new TFeature();
        services.AddSingleton<IAssistantFeature>(feature);
        services.AddSingleton(feature);
        return services;
    }

    public static IServiceCollection AddFeatureIf<TFeature>(
        this IServiceCollection services,
        bool condition)
        where TFeature : class, IAssistantFeature, new()
    {
        if (!condition)
        {
            return services;
        }
        return services.AddFeature<TFeature>();
    }

    public static IServiceCollection AddFeature(
        this IServiceCollection services,
        IAssistantFeature feature)
    {
        // It is registered under its runtime type, so a feature passed as IAssistantFeature can
        // still be resolved by its concrete class.
        services.AddSingleton(feature.GetType(), feature);
        services.AddSingleton<IAssistantFeature>(sp => feature);
        return services;
    }

    public static async Task InitializeFeaturesAsync(this System.IServiceProvider services)
    {
        var features = services.GetServices<IAssistantFeature>();
        foreach (var feature in features)
        {
            if (feature.IsEnabled)
            {
                // Each call is awaited in turn, so a later feature can rely on earlier ones having
                // finished; an exception ends the loop and skips the rest.
                await feature.InitializeAsync(services);
            }
        }
    }

    public static async Task DisposeFeaturesAsync(this System.IServiceProvider services)
    {
        var features = services.GetServices<IAssistantFeature>();
        foreach (var feature in features)
        {
            await feature.DisposeAsync();
        }
    }
}
