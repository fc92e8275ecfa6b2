using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// The structured question the loop asks the user when a task is underdetermined
/// — a question plus suggested options, always paired with
/// free-text — <see cref="FreeTextAllowed"/> is always true. Question text is model-derived
/// and carries its <see cref="ContentProvenance"/>.
/// </summary>
public sealed record AutonomousQuestion(
    string RunId,
    string QuestionId,
    int Number,
    int MaxQuestions,
    string Text,
    IReadOnlyList<string> Options,
    ContentProvenance Provenance)
{
    /// <summary>
    /// Free-text is always paired with the options.
    /// </summary>
    public bool FreeTextAllowed => true;
}
