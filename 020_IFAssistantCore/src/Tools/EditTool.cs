/*
 * Replaces text in an existing file and writes the result back. ExecuteAsync validates the request
 * and resolves the path. With a workspace manager it resolves against the scoped workspace and
 * refuses unwritable paths; without one it uses a plain full path. It then reads the whole file,
 * counts ordinal matches of OldString, and rewrites the file with either every match or only the
 * first replaced. A single match is required unless ReplaceAll is set, so an ambiguous edit fails
 * before anything is written. Errors come back as ToolResult failures, and GetActionSummary turns
 * the parameters and result into a short activity record.
 */
namespace IF.Assistant.Core.Tools;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Abstractions;
using Abstractions.Activity;
using Abstractions.FileSystem;
using Microsoft.Extensions.Logging;

/// <summary>
/// Tool for editing files by replacing text.
/// </summary>
[LocalOnly]
public sealed class EditTool : ToolBase<EditParams>, IToolWithActionSummary
{
    /// <summary>
    /// When null, paths resolve against the process's current directory and no write check is made.
    /// </summary>
    private readonly IUnifiedWorkspaceManager? _workspaceManager;
    /// <summary>
    /// Consulted only when a workspace manager is present; in that case it must be non-null or
    /// ResolvePath throws, and ExecuteAsync's catch turns that into a failure result.
    /// </summary>
    private readonly UnifiedWorkspace? _scopedWorkspace;
    private readonly ILogger<EditTool> _logger;

    public EditTool(
        IUnifiedWorkspaceManager? workspaceManager,
        ILogger<EditTool>? logger = null,
        UnifiedWorkspace? scopedWorkspace = null)
    {
        _workspaceManager = workspaceManager;
        _scopedWorkspace = scopedWorkspace;
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<EditTool>.Instance;
    }

    public override string Name => "Edit";

    public override string Description =>
        "Edit a file by replacing text. OldString must be unique in the file unless ReplaceAll=true. Use Read tool first to see the file content.";

    /// <inheritdoc />
    public AssistantAction? GetActionSummary(object parameters, ToolResult result)
    {
        // Any other parameter type yields no summary.
        if (parameters is not EditParams p) return null;

        // Only the file name goes into the description; the full caller-supplied path is kept in
        // Details.
        var fileName = string.IsNullOrEmpty(p.Path)
            ? "unknown"
            : Path.GetFileName(p.Path);

        return new AssistantAction
        {
            Description = result.IsSuccess
                ? $"Edited {fileName}"
                : $"Failed to edit {fileName}",
            Category = ActionCategory.Edit,
            Success = result.IsSuccess,
            Details = p.Path
        };
    }

    public override async Task<ToolResult> ExecuteAsync(EditParams parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            // Validate parameters
            if (string.IsNullOrWhiteSpace(parameters.Path))
            {
                return ToolResult.Failure("Path is required.");
            }

            // An empty OldString must be stopped here, because CountOccurrences would match it at
            // the same index and advance by zero forever; whitespace-only text is still a legal
            // search target.
            if (string.IsNullOrEmpty(parameters.OldString))
            {
                return ToolResult.Failure("OldString is required - the text to find and replace.");
            }

            // An empty NewString is allowed and deletes the matched text; only null is rejected.
            if (parameters.NewString == null)
            {
                return ToolResult.Failure("NewString is required - the replacement text (can be empty to delete).");
            }

            // Without this check the file would be rewritten unchanged and still reported as an
            // edit.
            if (parameters.OldString == parameters.NewString)
            {
                return ToolResult.Failure("OldString and NewString are identical - no change would be made.");
            }

            // Check for Windows reserved names (CON, NUL, PRN, etc.)
            if (PathValidation.IsWindowsReservedName(parameters.Path))
            {
                return ToolResult.Failure($"Invalid path: '{parameters.Path}' is a reserved Windows device name.");
            }

            // Resolve path using workspace manager if available
            var resolvedPath = ResolvePath(parameters.Path);

            // Check if file exists
            if (!File.Exists(resolvedPath))
            {
                // Existence is checked on the resolved path, but the message echoes the path as
                // the caller gave it.
                return ToolResult.Failure($"File not found: {parameters.Path}");
            }

            // Check write permission for reference workspaces
            var permissionCheck = CheckWritePermission(resolvedPath);
            // A null result means the write is allowed; otherwise it is a ready-made failure
            // returned as is.
            if (permissionCheck != null)
            {
                return permissionCheck;
            }

            // Read current content
            var content = await Polyfills.Polyfill.ReadAllTextAsync(resolvedPath, cancellationToken);

            // Count occurrences
            var occurrences = CountOccurrences(content, parameters.OldString);

            if (occurrences == 0)
            {
                return ToolResult.Failure(
                    "OldString not found in file. Make sure you're using the exact text including whitespace. Use Read tool to view the current file content.");
            }

            // For example, OldString found 3 times with ReplaceAll false fails with "found 3
            // times", and the file is left untouched.
            if (occurrences > 1 && !parameters.ReplaceAll)
            {
                return ToolResult.Failure(
                    $"OldString found {occurrences} times in file. Either:\n" +
                    "1. Provide more context to make it unique, or\n" +
                    "2. Set ReplaceAll=true to replace all occurrences.");
            }

            // Find line numbers for the change
            var firstLineNumber = FindLineNumber(content, parameters.OldString);

            // Perform the replacement
            string newContent;
            // string.Replace also matches ordinally and left to right without overlap, so the
            // number of replacements equals the count from CountOccurrences.
            if (parameters.ReplaceAll)
            {
                newContent = content.Replace(parameters.OldString, parameters.NewString);
            }
            else
            {
                // Replace first occurrence only
                newContent = ReplaceFirst(content, parameters.OldString, parameters.NewString);
            }

            // Write the new content
            await Polyfills.Polyfill.WriteAllTextAsync(resolvedPath, newContent, cancellationToken);

            // Build the change
            var replacementCount = parameters.ReplaceAll ? occurrences : 1;
            // The change records only the matched fragment and its replacement, not whole-file
            // content, under the unresolved path.
            var changes = new List<ToolChange>
            {
                new ToolChange
                {
                    Path = parameters.Path,
                    Before = parameters.OldString,
                    After = parameters.NewString,
                    Kind = ChangeKind.Modified
                }
            };

            // The line number comes from the content before replacement, so it points at where the
            // first match was.
            return ToolResult.Success(
                $"Edited {parameters.Path}: {replacementCount} replacement(s) at line {firstLineNumber}",
                changes);
        }
        catch (UnauthorizedAccessException ex)
        {
            // Access denial is returned without logging; every other exception, including the
            // missing-workspace error from ResolvePath, is logged as a warning first.
            return ToolResult.Failure($"Access denied: {ex.Message}");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Edit tool error for '{Path}'", parameters.Path);
            return ToolResult.Failure($"Error editing file: {ex.Message}");
        }
    }

    /// <summary>
    /// Resolves a path using workspace manager if available.
    /// </summary>
    private string ResolvePath(string path)
    {
        // With no manager, relative paths resolve against the current directory.
        if (_workspaceManager == null)
        {
            return Path.GetFullPath(path);
        }

        // The scoped UnifiedWorkspace is ctor-injected.
        var workspace = _scopedWorkspace ?? throw new InvalidOperationException(
            "EditTool requires a scoped workspace (SP-047 FT-2305). Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
        return _workspaceManager.ResolvePath(workspace, path);
    }

    /// <summary>
    /// Checks if the path is writable (not in a reference workspace).
    /// </summary>
    private ToolResult? CheckWritePermission(string resolvedPath)
    {
        // With no manager, every existing path counts as writable.
        if (_workspaceManager == null)
        {
            return null;
        }

        if (!_workspaceManager.IsPathWritable(resolvedPath))
        {
            // A path inside a known but unwritable workspace is reported by that workspace's name;
            // a path in no workspace gets the generic message.
            var workspace = _workspaceManager.GetWorkspaceForPath(resolvedPath);
            if (workspace != null)
            {
                return ToolResult.Failure(
                    $"Cannot edit reference workspace '{workspace.Name}'. " +
                    "Reference workspaces are read-only. Use Workspace tool to switch first.");
            }
            return ToolResult.Failure("Cannot edit this path. It is not within the active workspace.");
        }

        return null;
    }

    /// <summary>
    /// Counts non-overlapping occurrences of the search string.
    /// </summary>
    private static int CountOccurrences(string text, string search)
    {
        var count = 0;
        var index = 0;
        // Each search restarts just past the previous match, so "aa" in "aaaa" is found at indexes
        // 0 and 2, giving 2 rather than 3.
        while ((index = text.IndexOf(search, index, StringComparison.Ordinal)) != -1)
        {
            count++;
            index += search.Length;
        }
        return count;
    }

    /// <summary>
    /// Finds the 1-based line number of the first occurrence.
    /// </summary>
    private static int FindLineNumber(string text, string search)
    {
        var index = text.IndexOf(search, StringComparison.Ordinal);
        if (index == -1)
        {
            // ExecuteAsync calls this only after at least one match, so -1 does not reach its
            // result.
            return -1;
        }

        var lineNumber = 1;
        for (var i = 0; i < index; i++)
        {
            if (text[i] == '\n')
            {
                lineNumber++;
            }
        }
        return lineNumber;
    }

    /// <summary>
    /// Replaces only the first occurrence of search with replace.
    /// </summary>
    private static string ReplaceFirst(string text, string search, string replace)
    {
        var index = text.IndexOf(search, StringComparison.Ordinal);
        if (index == -1)
        {
            return text;
        }

        // For example, "abcabc" with search "bc" and replace "X" finds index 1 and yields "a" +
        // "X" + "abc" = "aXabc".
        return text[..index] + replace + text[(index + search.Length)..];
    }
}

/// <summary>
/// Parameters for the Edit tool.
/// </summary>
public sealed class EditParams
{
    /// <summary>
    /// The null! initializers only silence nullability warnings; ExecuteAsync checks Path,
    /// OldString and NewString itself.
    /// </summary>
    [Required]
    [Description("Path to file to edit")]
    public string Path { get; set; } = null!;

    [Required]
    [Description("Text to find and replace (must be unique unless ReplaceAll=true)")]
    public string OldString { get; set; } = null!;

    [Required]
    [Description("Replacement text (can be empty to delete)")]
    public string NewString { get; set; } = null!;

    /// <summary>
    /// When false, OldString must occur exactly once in the file.
    /// </summary>
    [Description("Replace all occurrences (default: false)")]
    public bool ReplaceAll { get; set; } = false;
}
