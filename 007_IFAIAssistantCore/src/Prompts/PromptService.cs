using System;
using IF.AI.Assistant.Abstractions.Prompts;

namespace IF.AI.Assistant.Core.Prompts;

/// <summary>
/// Static service for accessing prompts throughout the application.
/// Must be initialized at startup via Initialize or AddPrompts extension.
/// </summary>
public static class PromptService
{
    /// <summary>
    /// Process-wide; the last call to Initialize replaces any earlier registry.
    /// </summary>
    private static IPromptRegistry? _registry;

    /// <summary>
    /// Get the registry. Throws if not initialized.
    /// </summary>
    public static IPromptRegistry Registry =>
        _registry ?? throw new InvalidOperationException(
            "PromptService not initialized. Call PromptService.Initialize() at startup.");

    /// <summary>
    /// Check if the service has been initialized.
    /// </summary>
    public static bool IsInitialized => _registry != null;

    /// <summary>
    /// Initialize with a pre-configured registry (for DI).
    /// </summary>
    public static void Initialize(IPromptRegistry registry)
    {
        // Rejects null so IsInitialized can never be true with no registry behind it.
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
    }

    /// <summary>
    /// Initialize with providers (for non-DI scenarios).
    /// </summary>
    public static void Initialize(params IPromptProvider[] providers)
    {
        // Duplicate locales among the providers resolve to the last one registered.
        var registry = new PromptRegistry();
        foreach (var provider in providers)
        {
            registry.Register(provider);
        }
        _registry = registry;
    }

    /// <summary>
    /// Load a prompt by category and key.
    /// </summary>
    public static string? Load(string category, string key, string? locale = null)
    {
        // Throws InvalidOperationException when not initialized; callers that can run before
        // startup must check IsInitialized first.
        return Registry.Load(category, key, locale);
    }

    /// <summary>
    /// Reset the service (for testing).
    /// </summary>
    internal static void Reset()
    {
        _registry = null;
    }
}
