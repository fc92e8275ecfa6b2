using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Client.Console;

/// <summary>
/// User-facing options for the reference <see cref="ConsoleShell"/>.
/// </summary>
public sealed class ConsoleShellOptions
{
    /// <summary>
    /// Gets or sets the title displayed at the start of the session.
    /// </summary>
    public string Title { get; set; } = "IF.AI.Assistant";

    /// <summary>
    /// Gets or sets the help text displayed at the start.
    /// </summary>
    public string HelpText { get; set; } = "Type a message (or 'quit' to exit, 'clear' to reset history, '/hat', '/context', '/image', '/paste', '/voice'):";

    /// <summary>
    /// Gets or sets the prompt string displayed before user input.
    /// </summary>
    public string Prompt { get; set; } = "> ";

    /// <summary>
    /// Gets or sets the goodbye message displayed when exiting.
    /// </summary>
    public string GoodbyeMessage { get; set; } = "Goodbye!";

    /// <summary>
    /// Gets or sets the thinking sound to play during streaming and LLM processing.
    /// Set to null to disable.
    /// </summary>
    public string? ThinkingSound { get; set; } = "Hmm";

    /// <summary>
    /// Gets or sets a workspace path to use for this session.
    /// If not set, the path of the first registered workspace is used.
    /// </summary>
    public string? WorkspacePath { get; set; }

    /// <summary>
    /// Gets or sets whether to show a progress indicator during LLM generation.
    /// </summary>
    public bool ShowProgressIndicator { get; set; } = true;

    /// <summary>
    /// Gets or sets voice streaming options.
    /// </summary>
    public VoiceChunkingOptions VoiceChunkingOptions { get; set; }

    /// <summary>
    /// Gets or sets the conversation flow options for natural dialogue.
    /// </summary>
    public ConversationFlowOptions ConversationFlowOptions { get; set; }

    /// <summary>
    /// Gets or sets whether to use the natural conversation flow instead of
    /// the default bidirectional speech handling. Default is false.
    /// </summary>
    public bool UseNaturalConversationFlow { get; set; } = false;
}
