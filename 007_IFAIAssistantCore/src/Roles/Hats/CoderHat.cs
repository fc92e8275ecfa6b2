using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Roles.Hats;

/// <summary>
/// Pair programmer hat for code generation and technical discussion.
/// </summary>
public sealed class CoderHat : Hat
{
    public override string Id => "coder";
    public override string DisplayName => "Pair Programmer";
    public override string Description => "Writes code, explains decisions, follows project patterns";
    /// <summary>
    /// The hat id doubles as the prompt key under the "hats" category, so renaming it changes which
    /// prompt loads.
    /// </summary>
    public override string BehavioralPrompt => HatPromptLoader.Load(Id);
    /// <summary>
    /// Created once per instance, so every read returns the same array.
    /// </summary>
    public override IReadOnlyList<string> PreferredSkillIds { get; } = new[] { "eng-team" };
}
