using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Roles.Hats;

/// <summary>
/// Architect hat for system design, structure and trade-off discussion.
/// </summary>
public sealed class ArchitectHat : Hat
{
    public override string Id => "architect";
    public override string DisplayName => "Architect";
    public override string Description => "Designs structure, weighs trade-offs, keeps the big picture";
    public override string BehavioralPrompt => HatPromptLoader.Load(Id);
    public override IReadOnlyList<string> PreferredSkillIds { get; } = new[] { "eng-team" };
}
