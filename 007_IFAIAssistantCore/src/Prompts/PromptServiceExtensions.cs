using IF.AI.Assistant.Abstractions.Prompts;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Core.Prompts
{
    /// <summary>
    /// Extension methods for registering prompts with DI.
    /// </summary>
    public static class PromptServiceExtensions
    {
        /// <summary>
        /// Register prompts from providers.
        /// Call during startup after all providers are available.
        /// </summary>
        public static IServiceCollection AddPrompts(
            this IServiceCollection services,
            params IPromptProvider[] providers)
        {
            // Each call builds a fresh registry; calling AddPrompts twice re-initializes the
            // static service with the later registry.
            var registry = new PromptRegistry();

            // Providers register in array order; an empty array still registers and initializes an
            // empty registry.
            foreach (var provider in providers)
            {
                registry.Register(provider);
            }

            // The same instance backs both the DI singleton and the static service, so lookups
            // through either agree.
            services.AddSingleton<IPromptRegistry>(registry);

            // Initialize static service
            PromptService.Initialize(registry);

            return services;
        }

        /// <summary>
        /// Register prompts with a builder pattern.
        /// </summary>
        public static IServiceCollection AddPrompts(
            this IServiceCollection services,
            System.Action<IPromptRegistry> configure)
        {
            var registry = new PromptRegistry();
            // The callback must finish registering before initialization, because the static
            // service is pointed at the registry right after.
            configure(registry);

            services.AddSingleton<IPromptRegistry>(registry);
            PromptService.Initialize(registry);

            return services;
        }
    }
}
