/*
 * Declares a registry of prompt providers whose Load takes an optional locale, alongside a
 * nullable locale override that can be set and read back.
 */
namespace IF.AI.Assistant.Abstractions.Prompts;

public interface IPromptRegistry
{
    void Register(IPromptProvider provider);

    string? Load(string category, string key, string? locale = null);

    IEnumerable<string> RegisteredLocales { get; }

    void SetLocaleOverride(string? locale);

    string? LocaleOverride { get; }
}
