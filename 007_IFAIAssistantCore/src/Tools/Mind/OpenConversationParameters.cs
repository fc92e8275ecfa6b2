namespace IF.AI.Assistant.Core.Tools.Mind;

using System.ComponentModel.DataAnnotations;
using IF.AI.Assistant.Abstractions.Directives;

/// <summary>
/// Parameters the assistant fills when the user asks to open / start /
/// begin a new conversation. Urgency defaults to
/// <see cref="DirectiveUrgency.Comfortable"/>.
/// </summary>
public sealed class OpenConversationParameters
{
    /// <summary>Display name for the new workspace.</summary>
    [Required]
    public string Workspace { get; set; } = string.Empty;

    /// <summary>Optional first message for the new conversation.</summary>
    public string? InitialMessage { get; set; }

    /// <summary>
    /// How assertive the open-train ask should be. Defaults to
    /// <see cref="DirectiveUrgency.Comfortable"/>.
    /// </summary>
    public DirectiveUrgency Urgency { get; set; } = DirectiveUrgency.Comfortable;
}
