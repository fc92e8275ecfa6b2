using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Activity;
using IF.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using IF.Assistant.Core.Polyfills;

namespace IF.Assistant.Core.Tools;

/// <summary>
/// Tool for writing content to a file.
/// Creates the file if it doesn't exist, overwrites if it does.
/// Trust gate: LocalOnly — export must NEVER touch remote workspaces.
/// </summary>
[LocalOnly]
public sealed class WriteTool : ToolBase<WriteParams>, IToolWithActionSummary
{
    private readonly IUnifiedWorkspaceManager? _workspaceManager;
    // SP-047: scoped workspace, bound at SpawnTrain. Replaces the deprecated
    // GetActive()?.Id path at ExecuteAsync.
    private readonly UnifiedWorkspace? _scopedWorkspace;
    private readonly ILogger<WriteTool> _logger;

    /// <summary>
    /// Creates a new WriteTool, optionally bound to a specific workspace (SP-047).
    /// </summary>
    /// <param name="workspaceManager">Unified workspace manager for path resolution and permission checks. Pass null for legacy behavior (no permission checks).</param>
    /// <param name="logger">Optional logger.</param>
    /// <param name="scopedWorkspace">Workspace this tool instance is bound to — sourced
    /// from the Assistant instance at SpawnTrain. Required when a workspace manager is supplied.</param>
    public WriteTool(
        IUnifiedWorkspaceManager? workspaceManager,
        ILogger<WriteTool>? logger = null,
        UnifiedWorkspace? scopedWorkspace = null)
    {
        _workspaceManager = workspaceManager;
        _scopedWorkspace = scopedWorkspace;
        _logger = logger ?? NullLogger<WriteTool>.Instance;
    }

    public override string Name => "Write";

    public override string Description =>
        "Create or overwrite a file with content. Creates parent directories " +
        "automatically. Use FailIfExists=true to prevent overwriting.";

    public AssistantAction? GetActionSummary(object? parameters, ToolResult result)
    {
        if (parameters is not WriteParams p)
            return null;

        // Only the file name goes in the description, while the full path stays in Details; an
        // empty path falls back to "unknown".
        var fileName = string.IsNullOrEmpty(p.Path) ? "unknown" : Path.GetFileName(p.Path);
        return new AssistantAction
        {
            Description = result.IsSuccess ? $"Wrote {fileName}" : $"Failed to write {fileName}",
            Category = ActionCategory.FileWrite,
            Success = result.IsSuccess,
            Details = p.Path
        };
    }

    public override async Task<ToolResult> ExecuteAsync(WriteParams parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(parameters.Path))
                return ToolResult.Failure("Path is required.");

            if (parameters.Content == null)
                return ToolResult.Failure("Content is required.");

            // SCAPE-009 Layer 0: reject Windows reserved device names before any I/O.
            // Path.HasExtension passes these silently; CreateDirectories ignores them;
            // File.WriteAllText writes to the device. Tool must refuse at boundary.
            if (PathValidation.IsWindowsReservedName(parameters.Path))
                return ToolResult.Failure($"Invalid path: '{parameters.Path}' is a reserved Windows device name.");

            // Resolution comes after the cheap argument checks and before any file access, so the
            // permission check and every later I/O call act on the same absolute path.
            var resolvedPath = ResolvePath(parameters.Path);

            // Workspace route-through: check write permission for the resolved path
            var permissionError = CheckWritePermission(resolvedPath);
            // The permission check runs before File.Exists, so a refused path never has its
            // existence or contents probed.
            if (permissionError != null)
                return permissionError;

            // Check if file exists and FailIfExists is set
            var fileExists = File.Exists(resolvedPath);
            string? existingContent = null;
            // The old text is read only when an overwrite will happen; a new file leaves Before
            // null, which marks the change as a Create.
            if (fileExists)
            {
                // With FailIfExists set, an existing file is left untouched and nothing else on
                // disk changes, since directory creation comes later.
                if (parameters.FailIfExists)
                {
                    return ToolResult.Failure($"File already exists: {parameters.Path}. Set FailIfExists=false to overwrite.");
                }
                // SP-036 FT-1254: capture pre-image for LLM-driven mutation — preview needs it.
                existingContent = await Polyfill.ReadAllTextAsync(resolvedPath, cancellationToken);
            }

            // Create parent directories if needed
            if (parameters.CreateDirectories)
            {
                var directory = Path.GetDirectoryName(resolvedPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            else
            {
                // Check if directory exists when CreateDirectories is off
                var directory = Path.GetDirectoryName(resolvedPath);
                // An empty directory name, as for a root path, skips this check and lets the write
                // itself report the problem.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    return ToolResult.Failure($"Directory does not exist: {directory}. Set CreateDirectories=true to create it.");
                }
            }

            await Polyfill.WriteAllTextAsync(resolvedPath, parameters.Content, cancellationToken);

            // This counts the UTF-8 encoding of the content, which can differ from the bytes on
            // disk if the write helper adds a preamble or uses another encoding.
            var bytesWritten = Encoding.UTF8.GetByteCount(parameters.Content);

            var action = fileExists ? "Overwrote" : "Created";

            // SP-036 FT-1254: structured change — count-line truncation is brittle against users with hundreds of writes per session.
            var changes = new System.Collections.Generic.List<ToolChange>
            {
                new ToolChange
                {
                    // The change records the path as the caller supplied it, not the resolved
                    // absolute path.
                    Path = parameters.Path,
                    Before = existingContent,
                    After = parameters.Content,
                    Kind = fileExists ? ChangeKind.Edit : ChangeKind.Create,
                },
            };

            return ToolResult.Success(
                $"{action} {parameters.Path} ({FormatSize(bytesWritten)})",
                changes);
        }
        catch (UnauthorizedAccessException ex)
        {
            return ToolResult.Failure($"Access denied: {ex.Message}");
        }
        catch (DirectoryNotFoundException ex)
        {
            return ToolResult.Failure($"Directory not found: {ex.Message}");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Write tool error for '{Path}'", parameters.Path);
            return ToolResult.Failure($"Error writing file: {ex.Message}");
        }
    }

    /// <summary>
    /// Resolves path via scoped workspace (SP-047). Falls back to Path.GetFullPath
    /// when workspaceManager is null (back-compat for composition roots that don't
    /// wire one — tests, stand-alone CLIs).
    /// </summary>
    private string ResolvePath(string path)
    {
        // With no workspace manager the path resolves against the process's current directory, so
        // a relative path can land anywhere that process can reach.
        if (_workspaceManager == null)
            return Path.GetFullPath(path);

        // A manager without a scoped workspace is a wiring error, so this throws rather than
        // failing softly; the throw is caught in ExecuteAsync and returned as an "Error writing
        // file" failure.
        if (_scopedWorkspace == null)
            throw new InvalidOperationException(
                "WriteTool requires a scoped workspace (SP-047 FT-2305). Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");

        return _workspaceManager.ResolvePath(_scopedWorkspace, path);
    }

    /// <summary>
    /// Check if writes are allowed to the resolved path.
    /// Returns a failure ToolResult if the path is read-only, null if OK.
    /// Legacy mode (null workspace manager) allows all writes.
    /// </summary>
    private ToolResult? CheckWritePermission(string resolvedPath)
    {
        if (_workspaceManager == null)
            return null; // Legacy mode: no permission check

        // A workspace that owns the path but refuses writes is named as a reference workspace;
        // with no owning workspace, the path lies outside every workspace.
        if (!_workspaceManager.IsPathWritable(resolvedPath))
        {
            var workspace = _workspaceManager.GetWorkspaceForPath(resolvedPath);
            if (workspace != null)
                return ToolResult.Failure($"Cannot write to reference workspace '{workspace.Name}'. Reference workspaces are read-only. Use Workspace tool to switch first.");
            return ToolResult.Failure("Cannot write to this path. It is not within the active workspace.");
        }

        return null;
    }

    /// <summary>
    /// Sizes use 1024-based units: 1536 bytes gives "1.5 KB", and 1048576 bytes gives "1.0 MB".
    /// </summary>
    private static string FormatSize(int bytes)
    {
        if (bytes < 1024)
            return $"{bytes} bytes";
        if (bytes < 1024 * 1024)
            return $"{bytes / 1024.0:F1} KB";
        return $"{bytes / (1024.0 * 1024.0):F1} MB";
    }
}

/// <summary>
/// Parameters for write operation.
/// </summary>
public sealed class WriteParams
{
    /// <summary>
    /// Path to file to write.
    /// </summary>
    [Required]
    [Description("Path to file to write")]
    public string Path { get; set; } = null!;

    /// <summary>
    /// Content to write to the file.
    /// </summary>
    [Required]
    [Description("Content to write to the file")]
    public string Content { get; set; } = null!;

    /// <summary>
    /// If true, fail if file already exists instead of overwriting.
    /// Default: false (overwrite allowed).
    /// </summary>
    [Description("Fail if file already exists (default: false)")]
    public bool FailIfExists { get; set; } = false;

    /// <summary>
    /// If true, create parent directories if they don't exist.
    /// Default: true.
    /// </summary>
    [Description("Create parent directories if needed (default: true)")]
    public bool CreateDirectories { get; set; } = true;
}
