/*
 * Research hat with the fixed id "researcher" that prefers the problem-solving skill. Its
 * behavioral prompt is looked up by that id through HatPromptLoader on every read.
 */
using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Roles.Hats;

/// <summary>
/// Research partner hat for exploration and knowledge synthesis.
/// </summary>
public sealed class ResearcherHat : Hat
{
    public override string Id => "researcher";
    public override string DisplayName => "Research Partner";
    public override string Description => "Explores, questions, synthesizes - focuses on understanding before doing";
    public override string BehavioralPrompt => HatPromptLoader.Load(Id);
    public override IReadOnlyList<string> PreferredSkillIds { get; } = new[] { "problem-solving" };
}
