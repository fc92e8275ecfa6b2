/*
 * Appends user feedback as a Markdown entry to a log file under the scoped workspace's path, or
 * under the current directory when no workspace path is set. ExecuteAsync checks the message and
 * creates the log's directory. It then builds an ID from the UTC time plus six characters of a new
 * GUID and formats the entry with FormatFeedbackEntry. Finally it rewrites the file as its
 * existing text, or a fresh header on first use, followed by the new entry. The result carries the
 * ID, time and category, and GetActionSummary reports the category.
 */
namespace IF.Assistant.Core.Tools;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text;
using Abstractions;
using Abstractions.Activity;
using Abstractions.FileSystem;
using Microsoft.Extensions.Logging;

/// <summary>
/// Tool for users to submit feedback about tools, responses, or the assistant.
/// Stored in workspace for review and improvement.
/// </summary>
[LocalOnly]
[ExecuteWhileSpeaking] // Can run while TTS is playing
public sealed class FeedbackTool : ToolBase<FeedbackParams>, IToolWithActionSummary
{
    private readonly IUnifiedWorkspaceManager? _workspaceManager;
    private readonly UnifiedWorkspace? _scopedWorkspace;
    private readonly ILogger<FeedbackTool> _logger;
    /// <summary>
    /// Relative to the workspace root; its forward slashes are accepted as separators on both
    /// Windows and Unix.
    /// </summary>
    private const string FeedbackFileName = ".context/current/feedback.md";

    /// <summary>
    /// Creates a new Feedback tool (test-only constructor, no workspace support).
    /// </summary>
    public FeedbackTool()
    {
        // With no scoped workspace, ExecuteAsync writes the log under the process's current
        // directory.
        _workspaceManager = null;
        _scopedWorkspace = null;
        _logger = Microsoft.Extensions.Logging.Abstractions.NullLogger<FeedbackTool>.Instance;
    }

    public FeedbackTool(
        IUnifiedWorkspaceManager? workspaceManager,
        ILogger<FeedbackTool>? logger = null,
        UnifiedWorkspace? scopedWorkspace = null)
    {
        _workspaceManager = workspaceManager;
        _scopedWorkspace = scopedWorkspace;
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<FeedbackTool>.Instance;
    }

    public override string Name => "Feedback";

    public override string Description =>
        "Submit feedback about tools, responses, or the assistant. Categories: Bug, Suggestion, Quality, Performance, UX, Praise, Other. Stored in workspace for review.";

    /// <inheritdoc />
    public AssistantAction? GetActionSummary(object parameters, ToolResult result)
    {
        // Any other parameter type yields no summary.
        if (parameters is not FeedbackParams p) return null;

        return new AssistantAction
        {
            Description = result.IsSuccess
                ? $"Logged {p.Category} feedback"
                : "Failed to log feedback",
            Category = ActionCategory.Write,
            Success = result.IsSuccess,
            Details = p.Category.ToString()
        };
    }

    public override async Task<ToolResult> ExecuteAsync(FeedbackParams parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            // Validate feedback message
            if (string.IsNullOrWhiteSpace(parameters.Message))
            {
                return ToolResult.Failure("Message is required. Please provide feedback about what happened.");
            }

            // Get feedback file path from workspace or current directory
            var workspacePath = _scopedWorkspace?.Path;
            // Covers both a missing workspace and one whose path is empty.
            if (string.IsNullOrEmpty(workspacePath))
            {
                workspacePath = Directory.GetCurrentDirectory();
            }

            var feedbackFilePath = Path.Combine(workspacePath, FeedbackFileName);

            // Ensure directory exists
            var directory = Path.GetDirectoryName(feedbackFilePath);
            // CreateDirectory also creates missing parents, so both folder levels of the log path
            // appear on first use.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Generate feedback ID
            var feedbackId = $"FB-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..6]}";
            // The ID uses UTC time while the heading and submittedAt use local time, so the two
            // can differ by the machine's UTC offset.
            var timestamp = DateTime.Now;

            // Format feedback entry
            var entry = FormatFeedbackEntry(feedbackId, timestamp, parameters);

            // Read existing feedback file if it exists
            var existingContent = "";
            // The whole file is read and rewritten rather than opened for append, so each write
            // replaces the file with its previous text plus one entry.
            if (File.Exists(feedbackFilePath))
            {
                existingContent = await Polyfills.Polyfill.ReadAllTextAsync(feedbackFilePath, cancellationToken);
            }
            else
            {
                // Create initial file header
                existingContent = "# Feedback Log\n\n" +
                    "This file contains user feedback collected during assistant sessions.\n\n" +
                    "---\n\n";
            }

            // Append new feedback entry
            var newContent = existingContent + entry;

            // Write feedback file
            await Polyfills.Polyfill.WriteAllTextAsync(feedbackFilePath, newContent, cancellationToken);

            _logger.LogInformation("Feedback logged: {FeedbackId} - {Category}", feedbackId, parameters.Category);

            // Alongside the thank-you text, the dictionary exposes the ID, local submission time
            // and category name.
            return ToolResult.Success(
                $"Thank you for your feedback! Logged as {feedbackId}.",
                new Dictionary<string, object?>
                {
                    ["feedbackId"] = feedbackId,
                    ["submittedAt"] = timestamp,
                    ["category"] = parameters.Category.ToString()
                });
        }
        catch (Exception ex)
        {
            // Any failure, including directory creation or file I/O, becomes a failure result
            // after a warning log.
            _logger.LogWarning(ex, "Failed to log feedback");
            return ToolResult.Failure($"Failed to log feedback: {ex.Message}");
        }
    }

    private static string FormatFeedbackEntry(string feedbackId, DateTime timestamp, FeedbackParams parameters)
    {
        var sb = new StringBuilder();
        // Each entry starts with a level-two heading of local time and category.
        sb.AppendLine($"## {timestamp:yyyy-MM-dd HH:mm:ss} - {parameters.Category}");

        // Normal severity is omitted, so only Low, High or Critical appear in the entry.
        if (parameters.Severity != FeedbackSeverity.Normal)
        {
            sb.AppendLine($"**Severity**: {parameters.Severity}");
        }

        if (!string.IsNullOrWhiteSpace(parameters.ToolName))
        {
            sb.AppendLine($"**Tool**: {parameters.ToolName}");
        }

        if (!string.IsNullOrWhiteSpace(parameters.Context))
        {
            sb.AppendLine($"**Context**: {parameters.Context}");
        }

        // A blank line separates the optional metadata lines from the message body.
        sb.AppendLine();
        sb.AppendLine(parameters.Message);
        sb.AppendLine();
        sb.AppendLine($"*ID: {feedbackId}*");
        sb.AppendLine();
        // The trailing rule matches the header's separator, so every entry ends with "---" and a
        // blank line.
        sb.AppendLine("---");
        sb.AppendLine();

        return sb.ToString();
    }
}

/// <summary>
/// Parameters for the Feedback tool.
/// </summary>
public sealed class FeedbackParams
{
    /// <summary>
    /// A value type, so an omitted category falls back to the enum's default member rather than
    /// null.
    /// </summary>
    [Required]
    [Description("Category: Bug, Suggestion, Quality, Performance, UX, Praise, Other")]
    public FeedbackCategory Category { get; set; }

    [Required]
    [Description("Your feedback message - describe what happened or what you'd like")]
    public string Message { get; set; } = null!;

    /// <summary>
    /// Normal is the default and is the one severity not written into the entry.
    /// </summary>
    [Description("Severity: Low, Normal, High, Critical (default: Normal)")]
    public FeedbackSeverity Severity { get; set; } = FeedbackSeverity.Normal;

    [Description("What were you doing when this happened?")]
    public string? Context { get; set; }

    [Description("Name of the tool this feedback is about (if applicable)")]
    public string? ToolName { get; set; }
}
