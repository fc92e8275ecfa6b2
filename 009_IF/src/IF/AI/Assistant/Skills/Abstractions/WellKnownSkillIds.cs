/*
 * String constants for the built-in skill ids, so code refers to keys such as the red-team one
 * without repeating literals.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public static class WellKnownSkillIds
{
    public const string ProblemSolving = "problem-solving";
    public const string RedTeam = "red-team";
    public const string EngTeam = "eng-team";
    public const string Adversary = "adversary";
    public const string NasaSe = "nasa-se";
    public const string PromptEngineering = "prompt-engineering";
}
