using System;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Commands;

/// <summary>
/// Represents the result of processing a user input that might contain commands.
/// </summary>
public sealed class CommandResult
{
    /// <summary>
    /// Gets whether the input was a command.
    /// </summary>
    public bool IsCommand { get; init; }

    /// <summary>
    /// Gets the processed message to use. Null if the input was a command that produces output directly.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>
    /// Gets whether the assistant should exit (e.g., /bye command).
    /// </summary>
    public bool ShouldExit { get; init; }

    /// <summary>
    /// Gets whether history was cleared by a command.
    /// </summary>
    public bool HistoryCleared { get; init; }

    /// <summary>
    /// Gets the image path if specified via /image command.
    /// </summary>
    public string? ImagePath { get; init; }

    /// <summary>
    /// Gets the image prompt if specified via /image command.
    /// </summary>
    public string? ImagePrompt { get; init; }

    /// <summary>
    /// Gets whether this is a clipboard paste command.
    /// </summary>
    public bool IsPasteCommand { get; init; }

    /// <summary>
    /// Optional command body the interactive <c>/context</c> dispatch supplies
    /// so the command can query the assistant's REAL memory strategy instead of
    /// constructing a private default. Kept as <c>Func</c> (not a direct Assistant
    /// reference) so IF.AI.Assistant.Core.Commands stays Assistant-agnostic.
    /// Ignored everywhere else - SDK hosts show [CONTEXT], the web UI queries
    /// the GET /context endpoint.
    /// </summary>
    public Func<CancellationToken, Task<string>>? SessionCommand { get; init; }

    /// <summary>
    /// Creates a result indicating the input was not a command.
    /// </summary>
    public static CommandResult NotACommand => new() { IsCommand = false };

    /// <summary>
    /// Creates a result indicating a command to exit.
    /// </summary>
    public static CommandResult Exit => new() { IsCommand = true, ShouldExit = true };

    /// <summary>
    /// Creates a result with a message to display.
    /// </summary>
    public static CommandResult Handled(string? message = null) =>
        new() { IsCommand = true, Message = message };

    /// <summary>
    /// Creates a result indicating history was cleared.
    /// </summary>
    public static CommandResult ClearedHistory(string? message = null) =>
        new() { IsCommand = true, HistoryCleared = true, Message = message };

    /// <summary>
    /// Creates a result to analyze an image.
    /// </summary>
    public static CommandResult ImageCommand(string path, string prompt) =>
        new() { IsCommand = true, ImagePath = path, ImagePrompt = prompt };

    /// <summary>
    /// Creates a result to analyze clipboard image.
    /// </summary>
    public static CommandResult PasteCommand(string prompt) =>
        new() { IsCommand = true, IsPasteCommand = true, ImagePrompt = prompt };

    /// <summary>
    /// Creates a result that defers to a command body the interactive dispatch
    /// supplies a live <see cref="CancellationToken"/> for (see
    /// <see cref="SessionCommand"/> - how <c>/context</c> reaches the session's
    /// real memory strategy from the Commands assembly).
    /// </summary>
    public static CommandResult AsyncSession(Func<CancellationToken, Task<string>> command) =>
        new() { IsCommand = true, SessionCommand = command };
}
