using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using IF.AI.Assistant.Abstractions.Prompts;

namespace IF.AI.Assistant.Core.Prompts;

/// <summary>
/// Central registry for AI prompts with language fallback support.
/// Thread-safe implementation using ConcurrentDictionary.
/// </summary>
public sealed class PromptRegistry : IPromptRegistry
{
    private const string DefaultLocale = "en";

    /// <summary>
    /// Locale keys compare case-insensitively, so "EN" and "en" resolve to the same provider.
    /// </summary>
    private readonly ConcurrentDictionary<string, IPromptProvider> _providers = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Register a prompt provider for a specific locale.
    /// </summary>
    public void Register(IPromptProvider provider)
    {
        // A second provider for the same locale replaces the first.
        _providers[provider.Locale] = provider;
    }

    /// <summary>
    /// Load a prompt with locale fallback.
    /// Falls back to English if the requested locale doesn't have the prompt.
    /// </summary>
    public string? Load(string category, string key, string? locale = null)
    {
        // An empty string from a caller is kept as is and does not fall back to the current
        // culture.
        locale ??= GetCurrentLocale();

        // Try requested locale first
        if (_providers.TryGetValue(locale, out var provider))
        {
            var prompt = provider.Load(category, key);
            // A null result from the requested locale falls through to the English fallback.
            if (prompt != null)
            {
                return prompt;
            }
        }

        // Fall back to English if not found and requested locale isn't English
        if (!string.Equals(locale, DefaultLocale, StringComparison.OrdinalIgnoreCase) &&
            _providers.TryGetValue(DefaultLocale, out var fallbackProvider))
        {
            return fallbackProvider.Load(category, key);
        }

        // Return null if not found (callers decide how to handle)
        return null;
    }

    /// <summary>
    /// Get all registered locales.
    /// </summary>
    public IEnumerable<string> RegisteredLocales => _providers.Keys;

    /// <summary>
    /// Set locale override for testing or user preference.
    /// </summary>
    public string? LocaleOverride { get; private set; }

    /// <summary>
    /// Set the locale override (for testing or manual override).
    /// </summary>
    public void SetLocaleOverride(string? locale)
    {
        // Stored lower-case; passing null restores culture-based detection.
        LocaleOverride = locale?.ToLowerInvariant();
    }

    /// <summary>
    /// Get the current locale from system or override.
    /// </summary>
    private string GetCurrentLocale()
    {
        return LocaleOverride
            ?? System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLowerInvariant();
    }
}
