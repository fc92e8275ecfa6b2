using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core
{
    /// <summary>
    /// Extension methods wiring LLM configuration into the AssistantBuilder.
    /// </summary>
    public static class AssistantBuilderLLMExtensions
    {
        /// <summary>
        /// Static and shared by every builder in the process; registering one options type again
        /// replaces its earlier factory.
        /// </summary>
        private static readonly Dictionary<Type, BackendFromOptionsFactory> _backendFactories = new Dictionary<Type, BackendFromOptionsFactory>();
        private static Func<Backend, ILLMOptions, IAssistantBackend> _backendResolver;

        // Factory registry API for provider initialization
        public static void RegisterBackendFactory<TOptions>(BackendFromOptionsFactory factory) where TOptions : ILLMOptions
        {
            // Lookup is by exact runtime type, so a factory registered for a base options type
            // does not serve a subclass.
            _backendFactories[typeof(TOptions)] = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public static void SetBackendResolver(Func<Backend, ILLMOptions, IAssistantBackend> resolver)
        {
            _backendResolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }

        /// <summary>
        /// Configure the builder to use a backend described by the provided options instance.
        /// Dispatches via the options type -> backend factory mapping.
        /// Throws if no backend factory is registered for the options type.
        /// </summary>
        public static AssistantBuilder WithLLM(this AssistantBuilder builder, ILLMOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            // Validation runs before the factory lookup, so invalid options fail even when no
            // provider is registered.
            options.Validate();

            var optionsType = options.GetType();
            // Provider packages must register their factory before this call or configuration
            // fails here.
            if (!_backendFactories.TryGetValue(optionsType, out var factory))
            {
                throw new InvalidOperationException($"No backend factory registered for options type '{optionsType.Name}'. Ensure the provider package is referenced and its EnsureRegistered() method has been called.");
            }

            var backend = factory(options);
            return builder.WithBackend(backend);
        }

        /// <summary>
        /// Configure the builder from IConfiguration (platform-agnostic).
        /// </summary>
        public static AssistantBuilder WithLLM(this AssistantBuilder builder, IConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            // Configuration only picks the options type; the factory is still looked up by that
            // type below.
            var options = LLMOptionsFactory.Create(configuration);
            return builder.WithLLM(options);
        }

        /// <summary>
        /// Configure a tier for the Model Ladder using provided options.
        /// This registers the backend for the tier based on the options dispatcher.
        /// </summary>
        public static AssistantBuilder WithLLM(this AssistantBuilder builder, OperationTier tier, ILLMOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            // Same validation and lookup as the single-backend overload; only the tier differs.
            options.Validate();

            var optionsType = options.GetType();
            if (!_backendFactories.TryGetValue(optionsType, out var factory))
            {
                throw new InvalidOperationException($"No backend factory registered for options type '{optionsType.Name}'. Ensure the provider package is referenced and its EnsureRegistered() method has been called.");
            }

            var backend = factory(options);

            // Ensure a ModelLadder exists in the builder state
            if (!(builder.State.ModelLadder is ModelLadder ladder))
            {
                // Starts with no tiers set; each WithLLM call with a tier fills one slot.
                ladder = new ModelLadder(null, null, null);
                builder.State.ModelLadder = ladder;
            }

            // Applies to whichever ladder is in state now; a later WithModelLadder call replaces
            // this ladder and its tiers.
            ladder.SetTier(tier, backend);

            return builder;
        }

        /// <summary>
        /// Register a full ModelLadder into the builder.
        /// </summary>
        public static AssistantBuilder WithModelLadder(this AssistantBuilder builder, ModelLadder modelLadder)
        {
            if (modelLadder == null) throw new ArgumentNullException(nameof(modelLadder));
            // Replaces any ladder built earlier by tier calls.
            builder.State.ModelLadder = modelLadder;
            return builder;
        }
    }
}
