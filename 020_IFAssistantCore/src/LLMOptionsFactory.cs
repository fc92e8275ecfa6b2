using System;
using System.Collections.Generic;
using IF.Assistant.Abstractions;
using Microsoft.Extensions.Configuration;

namespace IF.Assistant.Core;

/// <summary>
/// Static factory for creating LLM options instances from configuration.
/// </summary>
public static class LLMOptionsFactory
{
    /// <summary>
    /// Provider names match case-insensitively. The dictionary is not synchronized, so registration
    /// should finish before concurrent Create calls.
    /// </summary>
    private static readonly Dictionary<string, Func<IConfiguration, ILLMOptions>> _factories = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Registers an LLM options factory for the specified provider.
    /// Called by each provider package's EnsureRegistered() method.
    /// </summary>
    public static void Register(string provider, Func<IConfiguration, ILLMOptions> factory)
    {
        // Registering the same provider again replaces the earlier factory.
        _factories[provider] = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    /// <summary>
    /// Returns true if a factory has been registered for the given provider name.
    /// </summary>
    public static bool IsRegistered(string provider) => _factories.ContainsKey(provider);

    /// <summary>
    /// Creates an LLM options instance based on configuration.
    /// Configuration must have "Provider" key set to one of the registered provider names.
    /// </summary>
    public static ILLMOptions Create(IConfiguration config)
    {
        // The "Provider" key is read relative to the section passed in, so callers pass the LLM
        // section itself.
        var provider = config["Provider"]
            ?? throw new InvalidOperationException("LLM:Provider not specified in configuration.");

        if (!_factories.TryGetValue(provider, out var factory))
        {
            throw new InvalidOperationException(
                $"Unknown LLM provider: '{provider}'. " +
                $"Ensure the provider package is referenced and its EnsureRegistered() method has been called.");
        }

        return factory(config);
    }
}
