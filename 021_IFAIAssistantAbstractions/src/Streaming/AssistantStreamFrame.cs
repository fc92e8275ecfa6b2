namespace IF.AI.Assistant.Abstractions.Streaming;

/// <summary>
/// Typed frame emitted while streaming an assistant turn. Preserves the
/// intra-turn order of text and tool boundaries that the collapsed
/// <c>IAsyncEnumerable&lt;string&gt;</c> protocol hides.
///
/// Frames:
/// - <see cref="PreToolText"/> for prose produced before a tool call.
/// - <see cref="ToolStarted"/> per tool, before dispatch.
/// - <see cref="ToolCompleted"/> per tool, after dispatch returns.
/// - <see cref="PostToolText"/> with whatever the model produced
///   after the last tool round resolved.
/// </summary>
public abstract record AssistantStreamFrame
{
    /// <summary>
    /// Protected, so frames are built only through derived records. Other assemblies can still
    /// derive, so a type switch over frames should keep a default branch. Pair ToolStarted with
    /// ToolCompleted by CallId, because ToolName can repeat when one tool runs twice in a turn.
    /// Arguments is the raw JSON string on both frames.
    /// </summary>
    protected AssistantStreamFrame() { }
}

/// <summary>
/// Prose the model emitted in the same bundle as a tool call, but before
/// the tool actually ran.
/// </summary>
/// <param name="Text">Concatenated text fragments for this inter-tool bundle.</param>
public sealed record PreToolText(string Text) : AssistantStreamFrame;

/// <summary>
/// A tool just started executing. Paired 1:1 with a later
/// <see cref="ToolCompleted"/>.
/// </summary>
/// <param name="ToolName">Short tool name.</param>
/// <param name="CallId">Provider-assigned id threaded through to <see cref="ToolResult"/>.</param>
/// <param name="Arguments">Raw JSON string of the tool arguments as the model sent them.</param>
public sealed record ToolStarted(string ToolName, string CallId, string Arguments) : AssistantStreamFrame;

/// <summary>
/// A tool finished executing.
/// </summary>
/// <param name="ToolName">Short tool name — matches the <see cref="ToolStarted"/> that preceded this.</param>
/// <param name="CallId">Provider-assigned id — matches the <see cref="ToolStarted"/>.</param>
/// <param name="Arguments">Raw JSON string of the tool arguments (same as <see cref="ToolStarted.Arguments"/>).</param>
/// <param name="Success">Whether the tool reported success.</param>
/// <param name="Content">Human-readable tool output.</param>
/// <param name="Metadata">Typed result payload. Null if the tool returned none.</param>
public sealed record ToolCompleted(
    string ToolName,
    string CallId,
    string Arguments,
    bool Success,
    string? Content,
    object? Metadata) : AssistantStreamFrame;

/// <summary>
/// Text the model produced after the last tool round completed.
/// </summary>
/// <param name="Text">Concatenated text fragments for this post-tool segment.</param>
public sealed record PostToolText(string Text) : AssistantStreamFrame;
