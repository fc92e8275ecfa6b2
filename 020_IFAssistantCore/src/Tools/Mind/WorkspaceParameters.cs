using IF.Assistant.Abstractions.Directives;

namespace IF.Assistant.Core.Tools.Mind;

/// <summary>
/// Reflection-based parameter type for <see cref="CloseTrainTool"/>.
/// </summary>
public sealed class CloseTrainParameters
{
    /// <summary>Train id from a prior <c>ListTrains</c> call.</summary>
    public string TrainId { get; set; } = string.Empty;
}

/// <summary>
/// Reflection-based parameter type for <see cref="FocusConversationTool"/>.
/// </summary>
public sealed class FocusConversationParameters
{
    /// <summary>Conversation (train) id from a prior <c>ListTrains</c> call.</summary>
    public string ConversationId { get; set; } = string.Empty;

    /// <summary>Focus urgency. Defaults to Routine when omitted.</summary>
    public DirectiveUrgency Urgency { get; set; } = DirectiveUrgency.Routine;
}

/// <summary>
/// Reflection-based parameter type for <see cref="OpenConversationTool"/>.
/// </summary>
public sealed class OpenConversationParameters
{
    /// <summary>Optional initial user message for the new conversation.</summary>
    public string? InitialMessage { get; set; }

    /// <summary>Workspace identifier (id, name, or alias).</summary>
    public string Workspace { get; set; } = string.Empty;

    /// <summary>Spawn urgency. Defaults to Routine when omitted.</summary>
    public DirectiveUrgency Urgency { get; set; } = DirectiveUrgency.Routine;
}

/// <summary>
/// Reflection-based parameter type for <see cref="ShowNotificationTool"/>.
/// </summary>
public sealed class ShowNotificationParameters
{
    /// <summary>Notification body text.</summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>Notification urgency. Defaults to Routine when omitted.</summary>
    public DirectiveUrgency Urgency { get; set; } = DirectiveUrgency.Routine;
}

/// <summary>
/// Reflection-based parameter type for <see cref="SpawnTrainTool"/>.
/// </summary>
public sealed class SpawnTrainParameters
{
    /// <summary>Workspace identifier (id, name, or alias — see tool description).</summary>
    public string WorkspaceId { get; set; } = string.Empty;
}

/// <summary>
/// Reflection-based parameter type for <see cref="SummarizeTrainTool"/>.
/// </summary>
public sealed class SummarizeTrainParameters
{
    /// <summary>Train id from a prior <c>ListTrains</c> call.</summary>
    public string TrainId { get; set; } = string.Empty;
}

/// <summary>
/// Reflection-based parameter type for <see cref="SurfaceInlineTool"/>.
/// </summary>
public sealed class SurfaceInlineParameters
{
    /// <summary>Inline message body text.</summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>Conversation (train) id from a prior <c>ListTrains</c> call.</summary>
    public string TrainId { get; set; } = string.Empty;
}
