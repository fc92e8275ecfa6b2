using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Parameters for the Read tool - read file contents.
/// </summary>
public sealed class ReadParams
{
    /// <summary>
    /// Path to file to read
    /// </summary>
    [Required]
    [System.ComponentModel.Description("Path to file to read")]
    public string? Path { get; set; }

    /// <summary>
    /// Starting line number (1-based, default: 1)
    /// </summary>
    [System.ComponentModel.Description("Starting line number (1-based, default: 1)")]
    public int? Offset { get; set; }

    /// <summary>
    /// Number of lines to read (default: 500)
    /// </summary>
    [System.ComponentModel.Description("Number of lines to read (default: 500)")]
    public int? Limit { get; set; }
}

/// <summary>
/// Read file contents.
/// </summary>
[LocalOnly]
public sealed class ReadTool : ToolBase<ReadParams>, IToolWithActionSummary, IUntrustedOutput
{
    private readonly IUnifiedWorkspaceManager? _workspaceManager;

    /// <summary>
    /// The workspace this tool reads from.
    ///
    /// A single file tool may not decide where a file is. The caller's
    /// workspace is the answer and there is nothing clever to add.
    /// </summary>
    private readonly UnifiedWorkspace? _scopedWorkspace;

    private readonly ILogger<ReadTool> _logger;
    private const int MaxLinesDefault = 500;
    private const int MaxLineLength = 2000;

    public ReadTool(
        IUnifiedWorkspaceManager? workspaceManager,
        ILogger<ReadTool>? logger = null,
        UnifiedWorkspace? scopedWorkspace = null)
    {
        _workspaceManager = workspaceManager;
        _scopedWorkspace = scopedWorkspace;
        _logger = logger ?? NullLogger<ReadTool>.Instance;
    }

    public override string Name => "Read";

    public override string Description =>
        "Read file contents. Use Offset and Limit for partial reads of large files. " +
        "Example: Offset=100, Limit=50 reads lines 100-150.";

    public AssistantAction? GetActionSummary(object parameters, ToolResult result)
    {
        if (parameters is not ReadParams input) return null;

        var fileName = string.IsNullOrEmpty(input.Path)
            ? "unknown"
            : System.IO.Path.GetFileName(input.Path);

        // The size is the length of the returned text, including the line-number prefixes and any
        // truncation notice, not the file's byte size.
        var size = result.Value?.ToString()?.Length ?? 0;

        return new AssistantAction
        {
            Description = result.IsSuccess
                ? $"Read {fileName} ({FormatSize(size)})"
                : $"Failed to read {fileName}",
            Category = ActionCategory.FileRead,
            Success = result.IsSuccess,
            Details = input.Path
        };
    }

    public override async Task<ToolResult> ExecuteAsync(
        ReadParams parameters,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Checked before resolving, because resolving an empty path would point at the
            // workspace root or the current directory.
            if (string.IsNullOrWhiteSpace(parameters.Path))
            {
                return ToolResult.Failure("Path is required.");
            }

            // Validate against Windows reserved device names. Otherwise Glob will find these
            // via EnumerateFiles; File.Exists here will then return false and Read will
            // falsely report "File not found" on a file that demonstrably exists.
            if (PathValidation.IsWindowsReservedName(parameters.Path))
            {
                return ToolResult.Failure(
                    $"Invalid path: '{parameters.Path}' is a reserved Windows device name.");
            }

            // Resolve path (handles workspace context or relative paths)
            var resolvedPath = ResolvePath(parameters.Path);

            // Checked before File.Exists, which returns false for a directory and would otherwise
            // produce a misleading "File not found".
            if (Directory.Exists(resolvedPath))
            {
                return ToolResult.Failure(
                    $"'{parameters.Path}' is a directory. Use Glob tool to list files or LS tool to list directory contents.");
            }

            if (!File.Exists(resolvedPath))
            {
                return ToolResult.Failure($"File not found: {parameters.Path}");
            }

            var fileInfo = new FileInfo(resolvedPath);

            // Read all lines and apply offset/limit locally (simplifies cross-platform support)
            var allLines = await Polyfills.Polyfill.ReadAllLinesAsync(resolvedPath, cancellationToken);
            var totalLines = allLines.Length;

            // Offset is 1-based; zero or a negative value clamps to the first line. Example:
            // Offset=100 becomes index 99.
            var offset = Math.Max(0, (parameters.Offset ?? 1) - 1); // Convert to 0-based
            var limit = parameters.Limit ?? MaxLinesDefault;

            // An empty file has zero lines, so only a read starting past the first line fails here.
            if (offset > 0 && offset >= totalLines)
            {
                return ToolResult.Failure(
                    $"Offset {parameters.Offset} exceeds file length ({totalLines} lines).");
            }

            // Extract the requested range
            var endIndex = Math.Min(offset + limit, totalLines);
            // Example: index 99 with Limit=50 on a 200-line file gives endIndex 149, lines
            // 100-149, and truncated is true. On a 120-line file it gives endIndex 120, and
            // truncated is false.
            var selectedLines = allLines.Skip(offset).Take(endIndex - offset).ToArray();
            var truncated = endIndex < totalLines;

            var sb = new StringBuilder();
            var startLine = offset + 1; // Back to 1-based for display

            for (var i = 0; i < selectedLines.Length; i++)
            {
                var lineNum = startLine + i;
                var line = selectedLines[i];

                // Truncate very long lines
                if (line.Length > MaxLineLength)
                {
                    // A cut line ends up as 2000 characters plus the marker, so line content never
                    // exceeds that length.
                    line = line.Substring(0, MaxLineLength) + "... [truncated]";
                }

                // The line number is right-aligned in six columns before the separator. Numbers of
                // seven or more digits widen the column.
                sb.AppendLine($"{lineNum,6}│ {line}");
            }

            if (truncated)
            {
                sb.AppendLine();
                sb.AppendLine($"[Showing lines {startLine}-{endIndex} of {totalLines}. Use Offset/Limit for more.]");
            }

            return ToolResult.Success(
                sb.ToString(),
                new Dictionary<string, object>
                {
                    ["totalLines"] = totalLines,
                    ["startLine"] = startLine,
                    ["endLine"] = endIndex,
                    ["truncated"] = truncated,
                    ["fileSizeBytes"] = fileInfo.Length
                });
        }
        catch (FileNotFoundException)
        {
            // Covers a file that disappears between the existence check and the read.
            return ToolResult.Failure($"File not found: {parameters.Path}");
        }
        catch (UnauthorizedAccessException ex)
        {
            return ToolResult.Failure($"Access denied: {ex.Message}");
        }
        catch (Exception ex)
        {
            // Only unexpected errors are logged; not-found and access-denied are ordinary results
            // for the model.
            _logger.LogWarning(ex, "Read tool error for '{Path}'", parameters.Path);
            return ToolResult.Failure($"Error reading file: {ex.Message}");
        }
    }

    private string ResolvePath(string path)
    {
        // Without a workspace manager, the path resolves against the process's current directory,
        // and the workspace is ignored.
        if (_workspaceManager == null)
        {
            return System.IO.Path.GetFullPath(path);
        }

        // With a manager but no scoped workspace, this throws. The catch in ExecuteAsync turns
        // that into an "Error reading file" failure rather than guessing a workspace.
        if (_scopedWorkspace == null)
        {
            // See _scopedWorkspace above.
            throw new InvalidOperationException(
                "ReadTool requires a scoped workspace (SP-047 FT-2305). Construct via the mind's "
                + "SpawnTrain or pass scopedWorkspace explicitly.");
        }

        return _workspaceManager.ResolvePath(_scopedWorkspace, path);
    }

    /// <summary>
    /// Decimal units: 1500 chars shows as "1.5KB", and 2,500,000 shows as "2.5MB".
    /// </summary>
    private static string FormatSize(int chars) => chars switch
    {
        < 1000 => $"{chars} chars",
        < 1_000_000 => $"{chars / 1000.0:F1}KB",
        _ => $"{chars / 1_000_000.0:F1}MB"
    };
}
