/*
 * Holds the console shell's settings: display strings with defaults for title, help, prompt,
 * goodbye and thinking sound, a progress-indicator switch, a conversation-flow switch, and
 * optional speech-chunking and conversation-flow settings.
 */
using IF.Assistant.Abstractions.Speech;

namespace IF.Assistant.Client.Console;

/// <summary>
/// Options for the interactive console shell.
/// </summary>
public sealed class ConsoleShellOptions
{
    /// <summary>
    /// When left empty, the shell's DI factory fills this from the default workspace's path.
    /// </summary>
    public string? WorkspacePath { get; set; }
    public VoiceChunkingOptions? VoiceChunkingOptions { get; set; }
    public ConversationFlowOptions? ConversationFlowOptions { get; set; }
    public bool UseNaturalConversationFlow { get; set; }
    public string Title { get; set; } = "IF.Assistant";
    public string HelpText { get; set; } = "Type a message (or 'quit' to exit, 'clear' to reset history, '/hat', '/context', '/image', '/paste', '/voice'):";
    public string Prompt { get; set; } = "> ";
    public string GoodbyeMessage { get; set; } = "Goodbye!";
    public string ThinkingSound { get; set; } = "Hmm";
    public bool ShowProgressIndicator { get; set; } = true;
}
