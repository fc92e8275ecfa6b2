using System;
using System.Collections.Generic;
using IF.AI.Assistant.Abstractions;
using Microsoft.Extensions.Configuration;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Factory for creating LLM options instances from configuration.
/// Provider packages register themselves via <see cref="Register"/>.
/// </summary>
public static class LLMOptionsFactory
{
	/// <summary>
	/// Provider names are matched case-insensitively, so "OpenAI" and "openai" share one entry.
	/// </summary>
	private static readonly Dictionary<string, Func<IConfiguration, ILLMOptions>> _factories = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Registers a factory function for creating a specific provider's options.
	/// </summary>
	/// <param name="provider">The provider name (e.g., "openai", "anthropic", "ollama").</param>
	/// <param name="factory">A factory function that creates the provider's options from configuration.</param>
	public static void Register(string provider, Func<IConfiguration, ILLMOptions> factory)
	{
		// Registering the same name again replaces the earlier factory. The dictionary is not
		// locked, so registration is expected to finish before concurrent Create calls.
		_factories[provider] = factory ?? throw new ArgumentNullException(nameof(factory));
	}

	/// <summary>
	/// Returns whether a provider has been registered.
	/// </summary>
	/// <param name="provider">The provider name to check.</param>
	public static bool IsRegistered(string provider)
	{
		return _factories.ContainsKey(provider);
	}

	/// <summary>
	/// Creates an LLM options instance based on the configured provider.
	/// </summary>
	/// <param name="config">The configuration containing LLM settings.</param>
	/// <returns>An ILLMOptions instance for the configured provider.</returns>
	/// <exception cref="InvalidOperationException">If the provider is unknown or not configured.</exception>
	public static ILLMOptions Create(IConfiguration config)
	{
		// The provider key is read from the section passed in, so callers pass the LLM section
		// rather than the root configuration.
		var provider = config["Provider"]
			?? throw new InvalidOperationException("LLM:Provider not specified in configuration.");

		if (!_factories.TryGetValue(provider, out var factory))
		{
			throw new InvalidOperationException(
				$"Unknown LLM provider: '{provider}'. " +
				"Ensure the provider package is referenced and its EnsureRegistered() method has been called.");
		}

		return factory(config);
	}
}
