/*
 * Security hat with the fixed id "security" that prefers the red-team and eng-team skills, in that
 * order. Its behavioral prompt is looked up by that id through HatPromptLoader on every read.
 */
using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Roles.Hats;

/// <summary>
/// Security analysis hat for threat modeling and vulnerability assessment.
/// </summary>
public sealed class SecurityHat : Hat
{
    public override string Id => "security";
    public override string DisplayName => "Security Analyst";
    public override string Description => "Finds vulnerabilities, models threats, suggests mitigations";
    public override string BehavioralPrompt => HatPromptLoader.Load(Id);
    public override IReadOnlyList<string> PreferredSkillIds { get; } = new[] { "red-team", "eng-team" };
}
