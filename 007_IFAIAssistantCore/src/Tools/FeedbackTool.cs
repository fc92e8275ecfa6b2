/*
 * Records user feedback by appending a markdown entry to a log file under the scoped workspace's
 * root, or under the process's current directory when no scoped workspace path is set.
 * ExecuteAsync rejects blank messages, makes sure the target folder exists, and builds an ID. It
 * formats the entry through FormatFeedbackEntry and writes the file back as its old text plus the
 * new entry. A fixed header is used in place of the old text when the file does not exist yet.
 * GetActionSummary turns the same parameters and the result into a FileWrite action, and
 * exceptions inside ExecuteAsync are logged and returned as a failed ToolResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Core.Polyfills;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Records user feedback by appending a markdown entry to the
    /// feedback log in the workspace.
    /// </summary>
    [LocalOnly]
    [ExecuteWhileSpeaking]
    public sealed class FeedbackTool : ToolBase<FeedbackParams>, IToolWithActionSummary, ITool
    {
        /// <summary>
        /// A relative path joined to the chosen root in ExecuteAsync; its folder part is created on
        /// demand before the first write.
        /// </summary>
        private const string FeedbackFileName = ".context/current/feedback.md";

        /// <summary>
        /// Stored by the workspace-aware constructor; the root is taken from the scoped workspace's
        /// Path.
        /// </summary>
        private readonly IUnifiedWorkspaceManager? _workspaceManager;
        private readonly UnifiedWorkspace? _scopedWorkspace;
        private readonly ILogger<FeedbackTool> _logger;

        /// <summary>
        /// Creates the tool without a workspace; feedback is written
        /// relative to the current directory.
        /// </summary>
        public FeedbackTool()
        {
            _workspaceManager = null;
            _scopedWorkspace = null;
            _logger = NullLogger<FeedbackTool>.Instance;
        }

        /// <summary>
        /// Creates the tool with an optional scoped workspace.
        /// </summary>
        public FeedbackTool(
            IUnifiedWorkspaceManager workspaceManager,
            ILogger<FeedbackTool>? logger = null,
            UnifiedWorkspace? scopedWorkspace = null)
        {
            _workspaceManager = workspaceManager;
            _scopedWorkspace = scopedWorkspace;
            _logger = logger ?? NullLogger<FeedbackTool>.Instance;
        }

        /// <inheritdoc />
        public override string Name => "Feedback";

        /// <inheritdoc />
        public override string Description =>
            "Submit feedback about tools, responses, or the assistant. Categories: Bug, Suggestion, Quality, Performance, UX, Praise, Other. Appends the feedback to .context/current/feedback.md.";

        /// <inheritdoc />
        public AssistantAction? GetActionSummary(object parameters, ToolResult result)
        {
            // Any other parameter type yields null, so no action summary is recorded for it.
            if (parameters is not FeedbackParams feedback)
            {
                return null;
            }

            // The description changes with success, while Details always carries the bare category
            // name, for example "Bug".
            return new AssistantAction
            {
                Description = result.IsSuccess
                    ? $"Logged {feedback.Category} feedback"
                    : "Failed to log feedback",
                Category = ActionCategory.FileWrite,
                Success = result.IsSuccess,
                Details = feedback.Category.ToString()
            };
        }

        /// <inheritdoc />
        public override async Task<ToolResult> ExecuteAsync(
            FeedbackParams parameters,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // A null, empty or whitespace-only message fails here, before any directory or
                // file is touched.
                if (string.IsNullOrWhiteSpace(parameters.Message))
                {
                    return ToolResult.Failure("Message is required. Please provide feedback about what happened.");
                }

                // The scoped workspace path wins; a missing workspace or an empty path falls back
                // to the current directory.
                var rootPath = _scopedWorkspace?.Path;
                if (string.IsNullOrEmpty(rootPath))
                {
                    rootPath = Directory.GetCurrentDirectory();
                }

                var feedbackFilePath = Path.Combine(rootPath, FeedbackFileName);
                // The folder is taken from the combined path, so a root of "/ws" gives
                // "/ws/.context/current". CreateDirectory also builds any missing parent levels.
                var directory = Path.GetDirectoryName(feedbackFilePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The ID is "FB-", the UTC date (yyyyMMdd) and time (HHmmss), and the first six
                // hex characters of a dash-free GUID. The GUID part keeps two entries logged in
                // the same second apart.
                var feedbackId = $"FB-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N").Substring(0, 6)}";
                // Local time is used for the entry heading and the submittedAt metadata, while the
                // ID uses UTC, so the two can differ by the machine's UTC offset.
                var timestamp = DateTime.Now;
                var entry = FormatFeedbackEntry(feedbackId, timestamp, parameters);

                string existing;
                // The whole existing log is read so it can be written back with the new entry at
                // the end.
                if (File.Exists(feedbackFilePath))
                {
                    existing = await Polyfill.ReadAllTextAsync(feedbackFilePath, cancellationToken);
                }
                else
                {
                    // Seed text for a new log; it comes before the first entry only.
                    existing = "# Feedback Log\n\nThis file contains user feedback collected during assistant sessions.\n\n---\n\n";
                }

                // Each call rewrites the full file content, so the work grows with the size of the
                // log.
                await Polyfill.WriteAllTextAsync(feedbackFilePath, existing + entry, cancellationToken);

                _logger.LogInformation("Feedback logged: {FeedbackId} - {Category}", feedbackId, parameters.Category);

                // The metadata repeats the ID, the local submission time and the category name for
                // callers that read structured output.
                return ToolResult.Success(
                    $"Thank you for your feedback! Logged as {feedbackId}.",
                    new Dictionary<string, object>
                    {
                        ["feedbackId"] = feedbackId,
                        ["submittedAt"] = timestamp,
                        ["category"] = parameters.Category.ToString()
                    });
            }
            catch (Exception ex)
            {
                // Logged at warning level. The message of any I/O or formatting error goes back to
                // the caller in the failure text.
                _logger.LogWarning(ex, "Failed to log feedback");
                return ToolResult.Failure("Failed to log feedback: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds one entry. For Category Bug, Severity High and no tool or context, it gives a "##
        /// &lt;local time&gt; - Bug" heading, a "**Severity**: High" line, a blank line, the
        /// message, a blank line, the italic ID line, a blank line, a "---" rule and a final blank
        /// line that separates it from the next entry.
        /// </summary>
        private static string FormatFeedbackEntry(string feedbackId, DateTime timestamp, FeedbackParams parameters)
        {
            var builder = new StringBuilder();
            builder.AppendLine($"## {timestamp:yyyy-MM-dd HH:mm:ss} - {parameters.Category}");

            // Normal is the default severity, so it is left out to keep ordinary entries short.
            if (parameters.Severity != FeedbackSeverity.Normal)
            {
                builder.AppendLine($"**Severity**: {parameters.Severity}");
            }

            // Optional lines appear only when they hold more than whitespace.
            if (!string.IsNullOrWhiteSpace(parameters.ToolName))
            {
                builder.AppendLine("**Tool**: " + parameters.ToolName);
            }

            if (!string.IsNullOrWhiteSpace(parameters.Context))
            {
                builder.AppendLine("**Context**: " + parameters.Context);
            }

            builder.AppendLine();
            builder.AppendLine(parameters.Message);
            builder.AppendLine();
            builder.AppendLine("*ID: " + feedbackId + "*");
            builder.AppendLine();
            builder.AppendLine("---");
            builder.AppendLine();
            return builder.ToString();
        }
    }

    /// <summary>
    /// Parameters for the Feedback tool.
    /// </summary>
    public sealed class FeedbackParams
    {
        /// <summary>
        /// The category of feedback.
        /// </summary>
        [Required]
        [Description("Category: Bug, Suggestion, Quality, Performance, UX, Praise, Other")]
        public FeedbackCategory Category { get; set; }

        /// <summary>
        /// The feedback message describing what happened or what you'd like.
        /// </summary>
        [Required]
        [Description("Your feedback message - describe what happened or what you'd like")]
        public string Message { get; set; } = null!;

        /// <summary>
        /// Optional context about what was being done when this occurred.
        /// </summary>
        [Description("What were you doing when this happened?")]
        public string? Context { get; set; }

        /// <summary>
        /// Optional tool name this feedback relates to.
        /// </summary>
        [Description("Name of the tool this feedback is about (if applicable)")]
        public string? ToolName { get; set; }

        /// <summary>
        /// Optional severity for bug reports.
        /// </summary>
        [Description("Severity: Low, Normal, High, Critical (default: Normal)")]
        public FeedbackSeverity Severity { get; set; } = FeedbackSeverity.Normal;
    }
}
