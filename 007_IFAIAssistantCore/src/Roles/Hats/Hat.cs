/*
 * Abstract base for hats. Subclasses must supply the Id, names, description and behavioral prompt;
 * by default a hat adds no tools, disables none, runs at Standard trust and prefers no skills.
 */
using System.Collections.Generic;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Roles;

namespace IF.AI.Assistant.Core.Roles.Hats;

/// <summary>
/// Base implementation for hats with default values.
/// </summary>
public abstract class Hat : IHat
{
    public abstract string Id { get; }
    public abstract string DisplayName { get; }
    public abstract string Description { get; }
    public abstract string BehavioralPrompt { get; }

    public virtual IEnumerable<ITool> AdditionalTools => System.Array.Empty<ITool>();
    public virtual IEnumerable<string> DisabledTools => System.Array.Empty<string>();
    public virtual HatTrustLevel TrustLevel => HatTrustLevel.Standard;
    public virtual IReadOnlyList<string> PreferredSkillIds => System.Array.Empty<string>();
}
