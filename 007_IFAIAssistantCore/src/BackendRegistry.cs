using System;
using System.Collections.Generic;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core
{
    /// <summary>
    /// Registry for backend provider builders.
    /// Allows backend packages to register themselves without creating compile-time dependencies.
    /// </summary>
    public static class BackendRegistry
    {
        private static readonly Dictionary<Backend, Func<AssistantBuilder, IProviderBuilder<AssistantBuilder>>> _providerBuilders =
            new Dictionary<Backend, Func<AssistantBuilder, IProviderBuilder<AssistantBuilder>>>();

        /// <summary>
        /// Registers a provider builder factory for a backend.
        /// Called by backend packages via module initializers.
        /// </summary>
        /// <param name="backend">The backend type.</param>
        /// <param name="factory">Factory function to create provider builder.</param>
        public static void Register(Backend backend, Func<AssistantBuilder, IProviderBuilder<AssistantBuilder>> factory)
        {
            // Assigning through the indexer means a repeat registration for the same backend
            // replaces the earlier factory rather than throwing. Null is rejected here so a lookup
            // never finds a null factory.
            _providerBuilders[backend] = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Creates a provider builder for the configured backend.
        /// </summary>
        /// <param name="backend">The backend type.</param>
        /// <param name="builder">The assistant builder.</param>
        /// <returns>Provider builder instance.</returns>
        /// <exception cref="InvalidOperationException">Backend not registered.</exception>
        internal static IProviderBuilder<AssistantBuilder> CreateProviderBuilder(Backend backend, AssistantBuilder builder)
        {
            // An unregistered backend throws instead of returning null, so callers never receive a
            // missing helper.
            if (!_providerBuilders.TryGetValue(backend, out var factory))
            {
                throw new InvalidOperationException(
                    $"Backend '{backend}' is not registered. Ensure the backend package is referenced " +
                    $"(e.g., IF.AI.Assistant.Backend.SemanticKernel or IF.AI.Assistant.Backend.AgentFramework).");
            }

            // The factory runs on every call and its result is not cached.
            return factory(builder);
        }

        /// <summary>
        /// Checks if a backend is registered.
        /// </summary>
        /// <param name="backend">The backend type to check.</param>
        /// <returns>True if registered, false otherwise.</returns>
        public static bool IsRegistered(Backend backend)
        {
            // True here means CreateProviderBuilder will not throw the not-registered error for
            // this backend.
            return _providerBuilders.ContainsKey(backend);
        }
    }
}
