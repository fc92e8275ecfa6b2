using IF.AI.Assistant.Core.Prompts;

namespace IF.AI.Assistant.Core.Roles.Hats
{
    /// <summary>
    /// Loads hat prompts from the prompt system.
    /// Falls back gracefully if prompts not initialized.
    /// </summary>
    internal static class HatPromptLoader
    {
        private const string Category = "hats";

        /// <summary>
        /// Load a hat prompt from the prompt system.
        /// Returns a fallback prompt if prompt not found or prompt system not initialized.
        /// </summary>
        public static string Load(string hatId)
        {
            // Checked first so a lookup never reaches an uninitialized static service; before
            // startup registration every hat gets the fallback text.
            if (!PromptService.IsInitialized)
            {
                return GetFallback(hatId);
            }

            // A registered catalog that lacks this hat also falls back, so callers always receive
            // a non-null prompt.
            return PromptService.Load(Category, hatId) ?? GetFallback(hatId);
        }

        private static string GetFallback(string hatId) =>
            $"## Current Role: {hatId}\n\nNo behavioral prompt configured.";
    }
}
