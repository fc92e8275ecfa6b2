namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// The user's answer to an <see cref="AutonomousQuestion"/>, classified by
/// its <see cref="AutonomousAnswerKind"/>; <see cref="OptionIndex"/> holds the chosen option
/// when one was picked.
/// </summary>
/// <param name="QuestionId">The <see cref="AutonomousQuestion.QuestionId"/> this answers.</param>
/// <param name="Kind">The answer kind.</param>
/// <param name="Text">Free-text detail / the suggested option's text, when given.</param>
/// <param name="OptionIndex">The chosen option's index, when one was picked.</param>
public sealed record AutonomousAnswer(
    string QuestionId,
    AutonomousAnswerKind Kind,
    string? Text = null,
    int? OptionIndex = null);
