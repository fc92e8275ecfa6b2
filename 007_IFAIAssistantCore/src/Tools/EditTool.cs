using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Tools;
using Polyfills;
using IF.AI.Assistant.Abstractions.Activity;


namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Tool for editing files by replacing text (only if it fits in one edit).
/// Now seamless - accepts any file path regardless of current workspace.
/// </summary>
[LocalOnly]
public sealed class EditTool : ToolBase<EditParams>, IToolWithActionSummary
{
    /// <summary>
    /// A null manager means direct host-filesystem access with no write-permission check at all.
    /// </summary>
    private readonly IUnifiedWorkspaceManager? _workspaceManager;
    private readonly UnifiedWorkspace? _scopedWorkspace;
    private readonly ILogger<EditTool> _logger;

    /// <param name="workspaceManager">The grant gateway; <c>null</c> = direct
    /// host-filesystem access (tests only).</param>
    /// <param name="scopedWorkspace">The single run-scoped context provider's
    /// narrowed execution workspace.
    /// Production registrations always pass it; a tool built with only the
    /// manager fails closed rather than resolving against the live manager.</param>
    public EditTool(
        IUnifiedWorkspaceManager? workspaceManager,
        ILogger<EditTool>? logger = null,
        UnifiedWorkspace? scopedWorkspace = null)
    {
        _workspaceManager = workspaceManager;
        _scopedWorkspace = scopedWorkspace;
        _logger = logger ?? NullLogger<EditTool>.Instance;
    }

    public override string Name => "Edit";

    public override string Description =>
        "Edit a file by replacing text. OldString must be unique in the file unless ReplaceAll=true. Use Read tool first to see the file content.";

    /// <summary>
    /// Provide a user-friendly summary of the edit action for the activity feed.
    /// </summary>
    public AssistantAction? GetActionSummary(object? parameters, ToolResult result)
    {
        if (parameters is not EditParams p) return null;

        var filename = string.IsNullOrEmpty(p.Path) ? "unknown" : System.IO.Path.GetFileName(p.Path);

        return new AssistantAction
        {
            Description = result.IsSuccess ? $"Edited {filename}" : $"Failed to edit {filename}",
            Category = Abstractions.Activity.ActionCategory.Edit,
            Success = result.IsSuccess,
            Details = p.Path
        };
    }

    public override async Task<ToolResult> ExecuteAsync(
        EditParams parameters,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(parameters.Path))
            {
                return ToolResult.Failure("Path is required.");
            }

            // An empty OldString is refused because it would match at every position.
            if (string.IsNullOrEmpty(parameters.OldString))
            {
                return ToolResult.Failure("OldString is required - the text to find and replace.");
            }

            // Null is refused but an empty string is allowed, which turns the edit into a
            // deletion.
            if (parameters.NewString is null)
            {
                return ToolResult.Failure("NewString is required - the replacement text (can be empty to delete).");
            }

            if (parameters.OldString == parameters.NewString)
            {
                return ToolResult.Failure("OldString and NewString are identical - no change would be made.");
            }

            // Guard against Windows device names (aux, nul, con, etc.)
            // FileInfo.Exists returns true for these, which would cause ReadAllTextAsync to block forever.
            if (PathValidation.IsWindowsReservedName(parameters.Path))
            {
                return ToolResult.Failure($"Invalid path: '{parameters.Path}' is a reserved Windows device name.");
            }

            // Resolve path against the turn's EXECUTION workspace. The context
            // strategy fixed it for >= 2 granted roots as one provider scope;
            // with no grant event yet (single
            // workspace / tests) the live-resolved path below is equivalent and lazy.
            var resolvedPath = ResolvePath(parameters.Path);

            if (!File.Exists(resolvedPath))
            {
                return ToolResult.Failure($"File not found: {parameters.Path}");
            }

            // Permission is checked after the existence check, so a missing file reports not-found
            // even when the path is outside the workspace.
            var permissionError = CheckWritePermission(resolvedPath);
            if (permissionError != null)
            {
                return permissionError;
            }

            var content = await Polyfill.ReadAllTextAsync(resolvedPath, cancellationToken);

            // Count occurrences
            var occurrences = CountOccurrences(content, parameters.OldString);

            if (occurrences == 0)
            {
                return ToolResult.Failure(
                    "OldString not found in file. Make sure you're using the exact text including whitespace. " +
                    "Use Read tool to view the current file content.");
            }

            // A single edit must match exactly once unless ReplaceAll is set, so the change cannot
            // land in an unintended place.
            if (occurrences > 1 && !parameters.ReplaceAll)
            {
                return ToolResult.Failure(
                    $"OldString found {occurrences} times in file. Either:\n" +
                    "1. Provide more context to make it unique, or\n" +
                    "2. Set ReplaceAll=true to replace all occurrences.");
            }

            // Find line number of first occurrence
            var firstLineNumber = FindLineNumber(content, parameters.OldString);

            // Perform the replacement
            var newContent = parameters.ReplaceAll
                ? content.Replace(parameters.OldString, parameters.NewString)
                : ReplaceFirst(content, parameters.OldString, parameters.NewString);

            // The whole file is rewritten; reading and writing are separate steps with nothing
            // holding the file between them.
            await Polyfill.WriteAllTextAsync(resolvedPath, newContent, cancellationToken);

            var replacementCount = parameters.ReplaceAll ? occurrences : 1;

            // Surface the per-call diff as a structured field so the
            // result-state audit can attribute the change reliably.
            var changes = new List<Abstractions.ToolChange>
            {
                new()
                {
                    // Path and strings are recorded as given, not resolved, and with ReplaceAll
                    // one entry stands for every occurrence.
                    Path = parameters.Path,
                    Before = parameters.OldString,
                    After = parameters.NewString,
                    Kind = Abstractions.ChangeKind.Modified
                }
            };
            return ToolResult.Success(
                $"Edited {parameters.Path}: {replacementCount} replacement(s) at line {firstLineNumber}",
                changes);
        }
        catch (UnauthorizedAccessException ex)
        {
            // Access-denied is reported without logging, unlike other errors.
            return ToolResult.Failure($"Access denied: {ex.Message}");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Edit tool error for '{Path}'", parameters.Path);
            return ToolResult.Failure($"Error editing file: {ex.Message}");
        }
    }

    /// <summary>
    /// Resolves the requested path against the bound agent's EXECUTION workspace
    /// (<see cref="_scopedWorkspace"/>), never the shared context manager's live
    /// state. Absent a manager (tests), falls back to <see cref="Path.GetFullPath"/>
    /// so name + record-key + on-disk stay aligned. A tool built with a manager
    /// but WITHOUT a scoped workspace fails closed: resolving against the live
    /// manager would reopen exactly the profile/execution drift this parameter
    /// closes.
    /// </summary>
    private string ResolvePath(string path)
    {
        if (_workspaceManager is null)
        {
            // Without a manager, relative paths resolve against the process working directory.
            return Path.GetFullPath(path);
        }
        if (_scopedWorkspace is null)
        {
            throw new InvalidOperationException(
                "EditTool requires a scoped workspace (SP-047 FT-2305). Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
        }
        return _workspaceManager.ResolvePath(_scopedWorkspace, path);
    }

    private ToolResult? CheckWritePermission(string resolvedPath)
    {
        if (_workspaceManager is null)
        {
            return null;
        }

        if (!_workspaceManager.IsPathWritable(resolvedPath))
        {
            // A path that belongs to a known workspace but is not writable is reported as a
            // read-only reference workspace.
            var ws = _workspaceManager.GetWorkspaceForPath(resolvedPath);
            if (ws is not null)
            {
                return ToolResult.Failure(
                    $"Cannot edit reference workspace '{ws.Name}'. Reference workspaces are read-only. Use Workspace tool to switch first.");
            }

            return ToolResult.Failure(
                "Cannot edit this path. It is not within the active workspace.");
        }

        return null;
    }

    private static int CountOccurrences(string text, string search)
    {
        var count = 0;
        var index = 0;
        while ((index = text.IndexOf(search, index, StringComparison.Ordinal)) != -1)
        {
            count++;
            // Skipping past each match counts non-overlapping occurrences: "aaa" contains "aa"
            // once, matching how string.Replace counts.
            index += search.Length;
        }
        return count;
    }

    private static int FindLineNumber(string text, string search)
    {
        var index = text.IndexOf(search, StringComparison.Ordinal);
        if (index == -1) return -1;

        var lineNumber = 1;
        for (var j = 0; j < index; j++)
        {
            // Only '\n' counts, so CRLF and LF files agree, while lone-CR line breaks are not
            // counted.
            if (text[j] == '\n') lineNumber++;
        }
        return lineNumber;
    }

    private static string ReplaceFirst(string text, string search, string replace)
    {
        var index = text.IndexOf(search, StringComparison.Ordinal);
        if (index == -1) return text;

        // Only the first ordinal match is replaced, matching the count of 1 that was checked
        // earlier.
        return text[..index] + replace + text[(index + search.Length)..];
    }
}
