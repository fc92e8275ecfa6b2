/*
 * Optional routing hints. None is one shared instance with no active hat and an empty preference
 * list.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public sealed class SkillRoutingContext
{
    public static SkillRoutingContext None { get; } = new();

    public string? ActiveHatId { get; init; }

    public IReadOnlyList<string> PreferredSkillIds { get; init; } = Array.Empty<string>();
}
