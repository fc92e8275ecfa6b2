namespace IF.AI.Assistant.Core.Agents.Autonomous
{
    /// <summary>
    /// One question-and-answer turn from an autonomous run: the bot asked, the user replied.
    /// </summary>
    public sealed record AutonomousUserExchange(
        int Number,
        string Question,
        string? ChosenOption,
        string? FreeText,
        bool Declined);
}
