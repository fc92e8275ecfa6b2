using System;
using IF.AI.Assistant.Core.Prompts;

namespace IF.AI.Assistant.Core.Personality
{
    /// <summary>
    /// Loads personality/behavioral prompts from the prompt system.
    /// </summary>
    internal static class PersonalityPromptLoader
    {
        private const string Category = "personality";

        /// <summary>
        /// Load a personality prompt by key, optionally localized.
        /// Returns null if prompt system not initialized or prompt not found.
        /// </summary>
        public static string? Load(string promptKey, string? locale = null)
        {
            // Unlike hat prompts there is no default text; callers must handle null.
            if (!PromptService.IsInitialized)
                return null;

            // The locale is passed through unchanged, and null requests the unlocalized prompt.
            return PromptService.Load(Category, promptKey, locale);
        }

        /// <summary>
        /// Load a personality prompt by key, optionally localized.
        /// Throws if prompt not found (use for required prompts).
        /// </summary>
        public static string LoadRequired(string promptKey, string? locale = null)
        {
            // An uninitialized prompt system also throws here, since Load returns null in that
            // case too.
            return Load(promptKey, locale)
                ?? throw new InvalidOperationException($"Required prompt '{promptKey}' not found.");
        }
    }
}
