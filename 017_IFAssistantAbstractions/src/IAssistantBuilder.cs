using IF.Assistant.Abstractions.FileSystem;

namespace IF.Assistant.Abstractions;

/// <summary>
/// Builder state for the unified assistant builder.
/// </summary>
public enum AssistantBuilderState
{
    /// <summary>Fresh builder - no backend configured yet.</summary>
    Initial,

    /// <summary>Backend configured - can add tools and call Build.</summary>
    BackendSet
}

/// <summary>
/// Builder for <see cref="IAssistant"/>.
/// Two-phase construction: configure backend once, then fluent with tools.
/// </summary>
public interface IAssistantBuilder
{
    /// <summary>
    /// Both return the builder for chaining. Per AssistantBuilderState, tools belong after the
    /// backend is set.
    /// </summary>
    IAssistantBuilder AddTool(ITool tool);
    IAssistantBuilder AddTools(IEnumerable<ITool> tools);
    AssistantBuilderState State { get; }
}
