using IF.AI.Assistant.Abstractions.Directives;

namespace IF.AI.Assistant.Core.Tools.Mind;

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
