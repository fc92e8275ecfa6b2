using System;

namespace IF.Assistant.Core.Commands;

/// <summary>
/// Result of processing a slash command.
/// </summary>
public sealed class CommandResult
{
    /// <summary>
    /// Whether this input was a command (true) or regular text (false).
    /// </summary>
    public bool IsCommand { get; init; }

    /// <summary>
    /// Message to display to the user (may include markup).
    /// </summary>
    public string? Message { get; init; }

    /// <summary>
    /// Whether the application should exit.
    /// </summary>
    public bool ShouldExit { get; init; }

    /// <summary>
    /// Whether the conversation history was cleared.
    /// </summary>
    public bool HistoryCleared { get; init; }

    /// <summary>
    /// Path to an image file to send to the vision model.
    /// </summary>
    public string? ImagePath { get; init; }

    /// <summary>
    /// Optional prompt/question to accompany the image.
    /// </summary>
    public string? ImagePrompt { get; init; }

    /// <summary>
    /// Whether this is a /paste command that needs clipboard access.
    /// </summary>
    public bool IsPasteCommand { get; init; }

    /// <summary>
    /// Set when the command needs to perform an async action (e.g., session resume).
    /// The hosting layer is responsible for executing this delegate.
    /// </summary>
    public Func<CancellationToken, Task<string>>? SessionCommand { get; init; }

    /// <summary>
    /// Creates a result indicating the input is not a command.
    /// </summary>
    public static CommandResult NotACommand => new() { IsCommand = false };

    /// <summary>
    /// Creates a result for a successful command with no special action.
    /// </summary>
    public static CommandResult Handled(string? message = null) =>
        new() { IsCommand = true, Message = message };

    /// <summary>
    /// Creates a result indicating the app should exit.
    /// </summary>
    public static CommandResult Exit => new() { IsCommand = true, ShouldExit = true };

    /// <summary>
    /// Creates a result indicating history was cleared.
    /// </summary>
    public static CommandResult ClearedHistory(string? message = null) =>
        new() { IsCommand = true, HistoryCleared = true, Message = message };

    /// <summary>
    /// Creates a result for an image command.
    /// </summary>
    public static CommandResult ImageCommand(string path, string? prompt) =>
        new() { IsCommand = true, ImagePath = path, ImagePrompt = prompt };

    /// <summary>
    /// Creates a result for a paste image command.
    /// </summary>
    public static CommandResult PasteCommand(string? prompt) =>
        new() { IsCommand = true, IsPasteCommand = true, ImagePrompt = prompt };

    /// <summary>
    /// Creates a result that delegates execution to an async session command.
    /// Used by /resume, /fork, /history, /save to allow the host to perform
    /// async session management while keeping CommandHandler synchronous.
    /// </summary>
    public static CommandResult AsyncSession(Func<CancellationToken, Task<string>> command) =>
        new() { IsCommand = true, SessionCommand = command };
}
