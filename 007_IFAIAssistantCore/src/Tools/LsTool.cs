/*
 * Lists one directory for a tool call and returns a text listing plus structured metadata.
 * ExecuteAsync maps the requested path through ResolvePath, gathers subdirectories and then files,
 * drops dot-names unless asked, sorts, caps the count and renders lines. ResolvePath uses the
 * process working directory when no workspace manager is given; with a manager it needs a scoped
 * workspace to resolve against. GetActionSummary separately turns the same parameters and the
 * finished result into a short action record. Errors come back as failure results rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.ComponentModel;
using System.Text;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Tool for listing directory contents.
/// Workspace-scoped: target path is resolved against the mind's data layer.
/// With a scopedWorkspace the listing is confined to that workspace root.
/// Falls back to process-cwd semantics for legacy constructions.
/// </summary>
[LocalOnly]
[ExecuteWhileSpeaking]
public sealed class LsTool : ToolBase<LsParams>, IToolWithActionSummary
{
    private readonly IUnifiedWorkspaceManager? _workspaceManager;
    /// <summary>
    /// With a workspace manager set but this left null, every ExecuteAsync call ends in the
    /// InvalidOperationException from ResolvePath, which is caught and returned as a generic
    /// listing error.
    /// </summary>
    private readonly UnifiedWorkspace? _scopedWorkspace;
    private readonly ILogger<LsTool> _logger;

    public LsTool(
        IUnifiedWorkspaceManager? workspaceManager,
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

    /// <inheritdoc/>
    public AssistantAction? GetActionSummary(object? parameters, ToolResult result)
    {
        if (parameters is not LsParams p)
            return null;

        // Trailing separators are trimmed first because GetFileName returns an empty string for a
        // path ending in one; "src/tools/" therefore yields "tools".
        var dirName = string.IsNullOrEmpty(p.Path) ? "workspace root" : System.IO.Path.GetFileName(p.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));
        return new AssistantAction
        {
            Description = result.IsSuccess ? $"Listed {dirName}" : $"Failed to list {dirName}",
            Category = ActionCategory.FileSystem,
            Success = result.IsSuccess,
            Details = p.Path
        };
    }

    public override Task<ToolResult> ExecuteAsync(LsParams parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing or blank path becomes ".", which ResolvePath turns into the process
            // working directory or into whatever the workspace manager resolves "." to for the
            // scoped workspace.
            var path = string.IsNullOrWhiteSpace(parameters.Path) ? "." : parameters.Path;
            var fullPath = ResolvePath(path);

            if (!Directory.Exists(fullPath))
            {
                // The file check runs only after the directory check fails, so a path naming a
                // file gets a hint toward the Read tool instead of a plain not-found message.
                if (File.Exists(fullPath))
                    return Task.FromResult(
                        ToolResult.Failure($"'{path}' is a file, not a directory. Use Read tool to view file contents."));
                return Task.FromResult(
                    ToolResult.Failure($"Directory not found: {path}"));
            }

            var entries = new List<DirectoryEntry>();
            var showHidden = parameters.ShowHidden;
            // A null MaxEntries means 100.
            var maxEntries = parameters.MaxEntries ?? 100;

            // Get directories
            foreach (var dirPath in PathValidation.SafeGetDirectories(fullPath))
            {
                var info = new DirectoryInfo(dirPath);
                // In the filter below, directories named ".context" stay visible even without
                // ShowHidden; files have no such exception.
                var name = info.Name;

                // Skip hidden unless requested
                if (!showHidden && name.StartsWith(".") && name != ".context")
                    continue;

                entries.Add(new DirectoryEntry
                {
                    Name = name,
                    IsDirectory = true,
                    Size = null,
                    LastModified = info.LastWriteTime
                });
            }

            // Get files
            foreach (var filePath in PathValidation.SafeGetFiles(fullPath))
            {
                // Size is read here so every file entry carries a non-null length, which
                // FormatSize later relies on.
                var info = new FileInfo(filePath);
                var name = info.Name;

                // Skip hidden unless requested
                if (!showHidden && name.StartsWith("."))
                    continue;

                entries.Add(new DirectoryEntry
                {
                    Name = name,
                    IsDirectory = false,
                    Size = info.Length,
                    LastModified = info.LastWriteTime
                });
            }

            // Sort: directories first, then alphabetically
            entries = entries
                .OrderByDescending(e => e.IsDirectory)
                .ThenBy(e => e.Name)
                .Take(maxEntries + 1)
                .ToList();

            // The sort takes one entry beyond the cap so that its presence shows more existed.
            // With a cap of 100 and 150 entries, 101 are kept, truncated is true and the list is
            // cut back to 100. The descending sort on the flag puts directories first because true
            // orders after false.
            var truncated = entries.Count > maxEntries;
            if (truncated)
                entries = entries.Take(maxEntries).ToList();

            // A directory holding only hidden entries also reports as empty here, since filtering
            // already removed them.
            if (entries.Count == 0)
            {
                return Task.FromResult(
                    ToolResult.Success($"Directory '{path}' is empty."));
            }

            var result = new StringBuilder();
            result.AppendLine($"Contents of {path}:");
            result.AppendLine();

            // These counts cover only the kept entries, not the whole directory, when the listing
            // was truncated.
            var dirCount = entries.Count(e => e.IsDirectory);
            var fileCount = entries.Count(e => !e.IsDirectory);

            foreach (var entry in entries)
            {
                if (entry.IsDirectory)
                {
                    result.AppendLine($"[DIR]  {entry.Name}/");
                }
                else
                {
                    var size = FormatSize(entry.Size.GetValueOrDefault());
                    result.AppendLine($"[FILE] {entry.Name} ({size})");
                }
            }

            result.AppendLine();
            result.AppendLine($"Total: {dirCount} directories, {fileCount} files");
            if (truncated)
                result.AppendLine($"(Results truncated to {maxEntries}. Use Glob for pattern matching.)");

            // The metadata repeats the kept entries as name, directory flag and size tuples, with
            // null size for directories.
            return Task.FromResult(ToolResult.Success(result.ToString(), new Dictionary<string, object>
            {
                ["entries"] = entries.Select(e => (e.Name, e.IsDirectory, e.Size)).ToList(),
                ["directoryCount"] = dirCount,
                ["fileCount"] = fileCount,
                ["truncated"] = truncated
            }));
        }
        catch (UnauthorizedAccessException ex)
        {
            // Access-denied errors return their own message and, unlike other errors, are not
            // logged.
            return Task.FromResult(ToolResult.Failure($"Access denied: {ex.Message}"));
        }
        catch (Exception ex)
        {
            // This also receives the InvalidOperationException that ResolvePath throws when no
            // scoped workspace was given.
            _logger.LogWarning(ex, "LS tool error for '{Path}'", parameters.Path);
            return Task.FromResult(ToolResult.Failure($"Error listing directory: {ex.Message}"));
        }
    }

    private string ResolvePath(string path)
    {
        // Without a workspace manager the path is resolved against the process working directory,
        // with no workspace confinement.
        if (_workspaceManager == null)
            return Path.GetFullPath(path);
        if (_scopedWorkspace == null)
            throw new InvalidOperationException(
                "LsTool requires a scoped workspace (SP-047 FT-2305). " +
                "Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
        return _workspaceManager.ResolvePath(_scopedWorkspace, path);
    }

    /// <summary>
    /// Uses binary steps with one decimal place: 1023 gives "1023 B" and 1536 gives "1.5 KB".
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes < 1024)
            return $"{bytes} B";
        if (bytes < 1024 * 1024)
            return $"{bytes / 1024.0:F1} KB";
        // The int product 1024 * 1024 * 1024 is 1073741824, which fits in int, so this threshold
        // does not overflow.
        if (bytes < 1024 * 1024 * 1024)
            return $"{bytes / (1024.0 * 1024):F1} MB";
        return $"{bytes / (1024.0 * 1024 * 1024):F1} GB";
    }

    /// <summary>
    /// Holds one listed item between gathering and rendering; Size stays null for directories.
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
/// Parameters for the LS tool.
/// </summary>
public sealed class LsParams
{
    [Description("Directory path to list (defaults to workspace root)")]
    public string? Path { get; set; }

    [Description("Include hidden files/directories (default: false)")]
    public bool ShowHidden { get; set; }

    /// <summary>
    /// Null falls back to 100 in ExecuteAsync.
    /// </summary>
    [Description("Maximum entries to return (default: 100)")]
    public int? MaxEntries { get; set; }
}
