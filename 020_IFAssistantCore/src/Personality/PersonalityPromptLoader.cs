using System;
using IF.Assistant.Core.Prompts;

namespace IF.Assistant.Core.Personality;

/// <summary>
/// Helper class for loading personality prompts via IPromptProvider.
/// Returns null if the prompt service is not initialized.
/// </summary>
internal static class PersonalityPromptLoader
{
    private const string Category = "personality";

    /// <summary>
    /// Load a prompt by key, returns null if not found.
    /// </summary>
    public static string? Load(string promptKey, string? locale = null)
    {
        // Unlike HatPromptLoader, this returns null and leaves each caller to choose its own
        // fallback text.
        if (!PromptService.IsInitialized)
        {
            return null;
        }

        return PromptService.Load(Category, promptKey, locale);
    }

    /// <summary>
    /// Load a prompt by key, throws if not found.
    /// </summary>
    public static string LoadRequired(string promptKey, string? locale = null)
    {
        // Also throws when the service is not initialized, since Load returns null in that case.
        return Load(promptKey, locale) ?? throw new InvalidOperationException($"Required prompt '{promptKey}' not found.");
    }
}
