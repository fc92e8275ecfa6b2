using IF.Assistant.Core.Prompts;

namespace IF.Assistant.Core.Roles.Hats;

/// <summary>
/// Loads hat behavioral prompts with fallback defaults.
/// </summary>
internal static class HatPromptLoader
{
    private const string Category = "hats";

    /// <summary>
    /// Load the behavioral prompt for a hat, with fallback if prompt service isn't initialized.
    /// </summary>
    public static string Load(string hatId)
    {
        // Checked first because PromptService.Load throws when no registry has been set.
        if (!PromptService.IsInitialized)
        {
            return GetFallback(hatId);
        }

        // A registered registry can still return null for an unknown hat, so the fallback covers
        // both cases.
        return PromptService.Load(Category, hatId) ?? GetFallback(hatId);
    }

    private static string GetFallback(string hatId)
    {
        // Never returns null, so a hat always has some prompt text, e.g. "## Current Role: coder"
        // for the coder hat.
        return $"## Current Role: {hatId}\n\nNo behavioral prompt configured.";
    }
}
