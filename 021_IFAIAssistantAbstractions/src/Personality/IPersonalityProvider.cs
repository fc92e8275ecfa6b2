/*
 * Declares system-prompt building and trait lookup for each Persona value, with an optional
 * context that defaults to null.
 */
namespace IF.AI.Assistant.Abstractions.Personality;

public interface IPersonalityProvider
{
    string BuildSystemPrompt(Persona persona, PersonalityContext? context = null);

    PersonalityTraits GetTraits(Persona persona);
}

public enum Persona
{
    Tessa,

    Cadence
}

public enum WitLevel
{
    Low,

    Medium,

    High
}

public enum FormalityLevel
{
    Low,

    Medium,

    High
}

public enum ProactivityLevel
{
    Low,

    Medium,

    High
}
