/*
 * Lists one directory for the assistant and returns both readable text and structured metadata.
 * ExecuteAsync resolves the path through ResolvePath against the workspace fixed at construction.
 * It then gathers subdirectories and files through the PathValidation helpers, drops hidden names
 * unless asked, sorts directories before files by name and caps the count. Exceptions raised
 * inside the listing come back as failure results instead of propagating. GetActionSummary
 * separately turns the same parameters and the finished result into a short action record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Activity;
using IF.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.Assistant.Core.Tools;

/// <summary>
/// List directory contents with file metadata.
/// </summary>
[LocalOnly]
[ExecuteWhileSpeaking]
public sealed class LsTool : ToolBase<LsParams>, IToolWithActionSummary
{
    private readonly IUnifiedWorkspaceManager _workspaceManager;
    /// <summary>
    /// May be null; ResolvePath then throws on first use whenever a workspace manager is present.
    /// </summary>
    private readonly UnifiedWorkspace? _scopedWorkspace;
    private readonly ILogger<LsTool> _logger;

    // FT-2305 / SP-047 Phase 3: workspace is scoped at construction.
    // Production mind spawning passes _ctx.Workspace; legacy tests continue
    // to pass null and resolution will throw at use-time.
    public LsTool(
        IUnifiedWorkspaceManager workspaceManager,
        ILogger<LsTool>? logger = null,
        UnifiedWorkspace? scopedWorkspace = null)
    {
        _workspaceManager = workspaceManager;
        _scopedWorkspace = scopedWorkspace;
        _logger = logger ?? NullLogger<LsTool>.Instance;
    }

    public override string Name => "LS";

    public override string Description =>
        "List directory contents. Shows files and subdirectories with sizes. " +
        "Path defaults to workspace root if not specified.";

    /// <summary>
    /// Get semantic action summary for this LS operation.
    /// </summary>
    public AssistantAction? GetActionSummary(object parameters, ToolResult result)
    {
        // Parameters of any other type produce no summary at all.
        if (parameters is not LsParams p)
            return null;

        // Trailing separators are trimmed first, so "src/tools/" yields "tools" rather than an
        // empty name; a null or empty path reads as the workspace root.
        var dirName = string.IsNullOrEmpty(p.Path) ? "workspace root" : Path.GetFileName(p.Path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

        return new AssistantAction
        {
            Description = result.IsSuccess ? $"Listed {dirName}" : $"Failed to list {dirName}",
            Category = ActionCategory.Internal,
            Success = result.IsSuccess,
            Details = p.Path
        };
    }

    public override Task<ToolResult> ExecuteAsync(LsParams parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            // A blank or whitespace-only path becomes ".", which ResolvePath turns into an
            // absolute location.
            var inputPath = string.IsNullOrWhiteSpace(parameters.Path) ? "." : parameters.Path;
            var fullPath = ResolvePath(inputPath);

            // A path that names a file gets its own message pointing at the Read tool, distinct
            // from a missing path.
            if (!Directory.Exists(fullPath))
            {
                if (File.Exists(fullPath))
                {
                    return Task.FromResult(ToolResult.Failure($"'{inputPath}' is a file, not a directory. Use Read tool to view file contents."));
                }
                return Task.FromResult(ToolResult.Failure($"Directory not found: {inputPath}"));
            }

            var entries = new List<DirectoryEntry>();
            var showHidden = parameters.ShowHidden;
            // Null means 100; the value is used unvalidated as the cap below.
            var maxEntries = parameters.MaxEntries ?? 100;

            // Get subdirectories
            foreach (var dir in PathValidation.SafeGetDirectories(fullPath))
            {
                var dirInfo = new DirectoryInfo(dir);
                var name = dirInfo.Name;

                // Skip hidden directories unless requested
                // Always skip .context (internal codeRAG storage, never user-visible)
                if (!showHidden && name.StartsWith(".") || name == ".context")
                    continue;

                entries.Add(new DirectoryEntry
                {
                    Name = name,
                    IsDirectory = true,
                    Size = null,
                    LastModified = dirInfo.LastWriteTime
                });
            }

            // Get files
            foreach (var file in PathValidation.SafeGetFiles(fullPath))
            {
                var fileInfo = new FileInfo(file);
                var name = fileInfo.Name;

                // Skip hidden files unless requested
                if (!showHidden && name.StartsWith("."))
                    continue;

                entries.Add(new DirectoryEntry
                {
                    Name = name,
                    IsDirectory = false,
                    Size = fileInfo.Length,
                    LastModified = fileInfo.LastWriteTime
                });
            }

            // Sort: directories first, then alphabetically
            entries = entries
                .OrderByDescending(e => e.IsDirectory)
                .ThenBy(e => e.Name)
                .Take(maxEntries + 1)
                .ToList();

            // The sort took maxEntries + 1 items so one surplus entry reveals truncation: with 100
            // allowed and 250 present, 101 are kept, truncated is true, and the list is cut back
            // to 100. Directories come first because OrderByDescending on a bool puts true ahead
            // of false.
            var truncated = entries.Count > maxEntries;
            if (truncated)
            {
                entries = entries.Take(maxEntries).ToList();
            }

            // Format output as a simple list (like Unix ls)
            if (entries.Count == 0)
            {
                // Also reached when every entry was hidden, or when MaxEntries is 0, since the
                // list is then trimmed to nothing.
                return Task.FromResult(ToolResult.Success($"Directory '{inputPath}' is empty."));
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine($"Contents of {inputPath}:");
            result.AppendLine();

            // Format as list
            var dirCount = entries.Count(e => e.IsDirectory);
            // Counts are taken after truncation, so the totals describe the listed entries, not
            // the whole directory.
            var fileCount = entries.Count(e => !e.IsDirectory);

            foreach (var entry in entries)
            {
                if (entry.IsDirectory)
                {
                    result.AppendLine($"[DIR]  {entry.Name}/");
                }
                else
                {
                    // Files always carry a length, so the zero fallback only satisfies the
                    // nullable type.
                    var sizeStr = FormatSize(entry.Size ?? 0);
                    result.AppendLine($"[FILE] {entry.Name} ({sizeStr})");
                }
            }

            result.AppendLine();
            result.AppendLine($"Total: {dirCount} directories, {fileCount} files");

            if (truncated)
            {
                result.AppendLine($"(Results truncated to {maxEntries}. Use Glob for pattern matching.)");
            }

            // The metadata mirrors the text: the same trimmed entries and counts, without
            // modification times.
            return Task.FromResult(ToolResult.Success(result.ToString(), new Dictionary<string, object>
            {
                ["entries"] = entries.Select(e => new { e.Name, e.IsDirectory, e.Size }).ToList(),
                ["directoryCount"] = dirCount,
                ["fileCount"] = fileCount,
                ["truncated"] = truncated
            }));
        }
        catch (UnauthorizedAccessException ex)
        {
            // Permission errors return a failure without logging; every other exception is logged
            // as a warning first.
            return Task.FromResult(ToolResult.Failure($"Access denied: {ex.Message}"));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "LS tool error for '{Path}'", parameters.Path);
            return Task.FromResult(ToolResult.Failure($"Error listing directory: {ex.Message}"));
        }
    }

    /// <summary>
    /// Resolve and validate path, ensuring it stays within allowed boundaries.
    /// </summary>
    private string ResolvePath(string path)
    {
        // Backward compat for tests: no manager → identity-style resolution.
        if (_workspaceManager is null)
            return Path.GetFullPath(path);

        // SP-047 Phase 3: scope is mandatory in production. Mind spawning
        // passes _ctx.Workspace; legacy tests pass null and get a clear error.
        if (_scopedWorkspace is null)
            throw new InvalidOperationException(
                "LsTool requires a scoped workspace (SP-047 FT-2305). " +
                "Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");

        // All boundary checks for the scoped workspace are left to the manager's resolution.
        return _workspaceManager.ResolvePath(_scopedWorkspace, path);
    }

    private static string FormatSize(long bytes)
    {
        // Each unit divides by 1024 and prints one decimal, so 1536 bytes gives "1.5 KB" and
        // 5,242,880 gives "5.0 MB"; anything from 1 GiB upward is shown in GB.
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
        if (bytes < 1024 * 1024 * 1024) return $"{bytes / (1024.0 * 1024.0):F1} MB";
        return $"{bytes / (1024.0 * 1024.0 * 1024.0):F1} GB";
    }

    /// <summary>
    /// Holds one listed item between collection and formatting; Size stays null for directories.
    /// </summary>
    private class DirectoryEntry
    {
        public string Name { get; init; } = "";
        public bool IsDirectory { get; init; }
        public long? Size { get; init; }
        public DateTime LastModified { get; init; }
    }
}

/// <summary>
/// Arguments supplied to the tool; the Description attributes document each field, and a null Path
/// or MaxEntries selects the defaults applied in ExecuteAsync.
/// </summary>
public sealed class LsParams
{
    [Description("Directory path to list (defaults to workspace root)")]
    public string? Path { get; set; }

    [Description("Include hidden files/directories (default: false)")]
    public bool ShowHidden { get; set; }

    [Description("Maximum entries to return (default: 100)")]
    public int? MaxEntries { get; set; }
}
