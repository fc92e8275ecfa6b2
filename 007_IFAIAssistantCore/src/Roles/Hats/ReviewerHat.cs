using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Roles.Hats;

/// <summary>
/// Code reviewer hat for PR and code review tasks.
/// </summary>
public sealed class ReviewerHat : Hat
{
    public override string Id => "reviewer";
    public override string DisplayName => "Code Reviewer";
    public override string Description => "Reviews code objectively, finds issues, suggests improvements";
    public override string BehavioralPrompt => HatPromptLoader.Load(Id);
    /// <summary>
    /// Order is kept as written, so "eng-team" comes before "adversary".
    /// </summary>
    public override IReadOnlyList<string> PreferredSkillIds { get; } = new[] { "eng-team", "adversary" };
}
