using System;
using IF.Assistant.Abstractions.Prompts;
using Microsoft.Extensions.DependencyInjection;

namespace IF.Assistant.Core.Prompts;

/// <summary>
/// Extension methods for registering prompt services in DI containers.
/// </summary>
public static class PromptServiceExtensions
{
    /// <summary>
    /// Add prompt services to the service collection.
    /// This also initializes the static PromptService.
    /// </summary>
    public static IServiceCollection AddPrompts(this IServiceCollection services, params IPromptProvider[] providers)
    {
        var registry = new PromptRegistry();
        foreach (var provider in providers)
        {
            registry.Register(provider);
        }

        // The same instance is registered in DI and in the static service, so both see the same
        // providers.
        services.AddSingleton<IPromptRegistry>(registry);

        // Also initialize the static service for code that can't use DI
        PromptService.Initialize(registry);

        return services;
    }

    /// <summary>
    /// Add prompt services with configuration.
    /// </summary>
    public static IServiceCollection AddPrompts(
        this IServiceCollection services,
        Action<IPromptRegistry> configure)
    {
        var registry = new PromptRegistry();
        // Runs before registration, so the registry is fully configured before anything can
        // resolve it.
        configure(registry);

        services.AddSingleton<IPromptRegistry>(registry);
        PromptService.Initialize(registry);

        return services;
    }
}
