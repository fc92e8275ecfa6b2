/*
 * Declares a role with an identity, behavioral prompt text, tools it adds or disables by name, and
 * a trust level.
 */
namespace IF.AI.Assistant.Abstractions.Roles;

public interface IHat
{
    string Id { get; }

    string DisplayName { get; }

    string Description { get; }

    string BehavioralPrompt { get; }

    IEnumerable<ITool> AdditionalTools { get; }

    IEnumerable<string> DisabledTools { get; }

    HatTrustLevel TrustLevel { get; }
}

public enum HatTrustLevel
{
    BuiltIn,

    Application,

    User,
    Standard,
}
