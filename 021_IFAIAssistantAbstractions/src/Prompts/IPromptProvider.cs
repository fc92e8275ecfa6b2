/*
 * Declares a prompt source bound to one locale, loading nullable text by category and key.
 */
namespace IF.AI.Assistant.Abstractions.Prompts;

public interface IPromptProvider
{
    string Locale { get; }

    string? Load(string category, string key);

    IEnumerable<string> ListPrompts(string category);
}
