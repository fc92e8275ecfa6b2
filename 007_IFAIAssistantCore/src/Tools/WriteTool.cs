/*
 * Writes text content to a file resolved inside the train's scoped workspace, then checks the
 * result on disk. ExecuteAsync validates the arguments, resolves the path through ResolvePath, and
 * asks CheckWritePermission whether the manager allows writing there. It then handles the
 * existing-file and missing-directory cases before writing UTF-8 without a byte order mark. After
 * writing it compares the file length with the encoded byte count, and on success returns a
 * ToolChange holding the old and new content. GetActionSummary turns the same parameters and
 * result into an activity entry.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Creates new files with specified content.
    /// </summary>
    [LocalOnly]
    public sealed class WriteTool : ToolBase<WriteParams>, IToolWithActionSummary
    {
        // Files are written as UTF-8 without a byte order mark.
        private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

        /// <summary>
        /// May be null because the constructor does not check it; ResolvePath and
        /// CheckWritePermission then fall back to plain full-path resolution and skip the
        /// permission check.
        /// </summary>
        private readonly IUnifiedWorkspaceManager _workspaceManager;
        /// <summary>
        /// Required whenever a manager is present; ResolvePath throws without it.
        /// </summary>
        private readonly UnifiedWorkspace? _scopedWorkspace;
        private readonly ILogger<WriteTool> _logger;

        public WriteTool(
            IUnifiedWorkspaceManager workspaceManager,
            ILogger<WriteTool>? logger = null,
            UnifiedWorkspace? scopedWorkspace = null)
        {
            _workspaceManager = workspaceManager;
            _scopedWorkspace = scopedWorkspace;
            _logger = logger ?? NullLogger<WriteTool>.Instance;
        }

        public override string Name => "Write";

        public override string Description =>
            "Create or overwrite a file with content. " +
            "Creates parent directories automatically. " +
            "Use FailIfExists=true to prevent overwriting.";

        /// <inheritdoc />
        public AssistantAction? GetActionSummary(object parameters, ToolResult result)
        {
            // Any other parameter type returns null, so no activity entry is produced.
            if (parameters is not WriteParams p)
            {
                return null;
            }

            // Only the file name appears in the description; the path as supplied goes into
            // Details.
            var fileName = string.IsNullOrEmpty(p.Path) ? "unknown" : Path.GetFileName(p.Path);
            return new AssistantAction
            {
                Description = result.IsSuccess ? $"Wrote {fileName}" : $"Failed to write {fileName}",
                Category = Abstractions.Activity.ActionCategory.FileModified,
                Success = result.IsSuccess,
                Details = p.Path
            };
        }

        public override async Task<ToolResult> ExecuteAsync(WriteParams parameters, CancellationToken cancellationToken = default)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(parameters.Path))
                {
                    return ToolResult.Failure("Path is required.");
                }

                // Null content is rejected, but an empty string is allowed and produces a
                // zero-byte file.
                if (parameters.Content == null)
                {
                    return ToolResult.Failure("Content is required.");
                }

                // Checked on the raw path before resolution, so reserved device names never reach
                // the file system calls below.
                if (PathValidation.IsWindowsReservedName(parameters.Path))
                {
                    return ToolResult.Failure(
                        $"Invalid path: '{parameters.Path}' is a reserved Windows device name.");
                }

                // Throws InvalidOperationException when a manager exists but no scoped workspace
                // does; the general catch below turns that into an error result.
                var resolvedPath = ResolvePath(parameters.Path);

                // Permission is judged on the resolved path, so relative input is checked against
                // where it actually lands.
                var permissionCheck = CheckWritePermission(resolvedPath);
                if (permissionCheck != null)
                {
                    return permissionCheck;
                }

                var fileExists = File.Exists(resolvedPath);
                string? existingContent = null;

                // Existing content is read only when overwriting, so the ToolChange can record
                // Before; for a new file Before stays null.
                if (fileExists)
                {
                    if (parameters.FailIfExists)
                    {
                        return ToolResult.Failure($"File already exists: {parameters.Path}. Set FailIfExists=false to overwrite.");
                    }

                    existingContent = await Polyfills.Polyfill.ReadAllTextAsync(resolvedPath, cancellationToken).ConfigureAwait(false);
                }

                // Both branches compute the parent directory; a null or empty parent, as for a
                // root path, skips both the creation and the existence check.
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
                    var directory = Path.GetDirectoryName(resolvedPath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        return ToolResult.Failure($"Directory does not exist: {directory}. Set CreateDirectories=true to create it.");
                    }
                }

                await Polyfills.Polyfill.WriteAllTextAsync(resolvedPath, parameters.Content, Utf8NoBom, cancellationToken).ConfigureAwait(false);

                // The expected size uses the same BOM-less encoding as the write. For example,
                // 'héllo' is 5 characters but 6 bytes, so the file must be exactly 6 bytes long. A
                // byte order mark would add 3 bytes and fail this check.
                var byteCount = Utf8NoBom.GetByteCount(parameters.Content);

                // A fresh FileInfo reads the file's current state on disk after the write.
                var written = new FileInfo(resolvedPath);
                if (!written.Exists)
                {
                    return ToolResult.Failure(
                        $"Write reported no error but no file exists at {resolvedPath}. Nothing was saved.");
                }
                // A length mismatch is reported as a failure even though some data may be on disk,
                // so callers never treat a short or long file as saved.
                if (written.Length != byteCount)
                {
                    return ToolResult.Failure(
                        $"Write verification failed for {resolvedPath}: expected {byteCount} bytes on disk, " +
                        $"found {written.Length}. The file may be partially written; treat it as not saved.");
                }

                var finalSize = written.Length;
                var action = fileExists ? "Overwrote" : "Created";

                var changes = new List<ToolChange>
                {
                    new ToolChange
                    {
                        // The change records the path as the caller gave it, while the success
                        // message shows the resolved path.
                        Path = parameters.Path,
                        Before = existingContent,
                        After = parameters.Content,
                        Kind = fileExists ? ChangeKind.Modified : ChangeKind.Created
                    }
                };

                return ToolResult.Success($"{action} {resolvedPath} ({FormatSize(finalSize)})", changes);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access and missing-directory errors get their own prefixes and are not logged;
                // every other exception is logged together with the path.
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

        // Resolves the path against the scoped workspace when a workspace manager is present;
        // a scoped workspace is then required.
        private string ResolvePath(string path)
        {
            // Without a manager the path is made absolute against the process working directory,
            // with no workspace scoping.
            if (_workspaceManager == null)
            {
                return Path.GetFullPath(path);
            }
            if (_scopedWorkspace == null)
            {
                throw new InvalidOperationException(
                    "WriteTool requires a scoped workspace (SP-047 FT-2305). " +
                    "Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
            }
            return _workspaceManager.ResolvePath(_scopedWorkspace, path);
        }

        /// <summary>
        /// Returns null when writing may proceed, or a failure result explaining the refusal. When
        /// the manager reports the path as not writable, a path inside some known workspace is
        /// reported as a read-only reference, and any other path as outside the active workspace.
        /// </summary>
        private ToolResult? CheckWritePermission(string resolvedPath)
        {
            if (_workspaceManager == null) return null;

            if (!_workspaceManager.IsPathWritable(resolvedPath))
            {
                var workspace = _workspaceManager.GetWorkspaceForPath(resolvedPath);
                if (workspace != null)
                {
                    return ToolResult.Failure(
                        $"Cannot write to reference workspace '{workspace.Name}'. " +
                        "Reference workspaces are read-only. Use Workspace tool to switch first.");
                }
                return ToolResult.Failure(
                    "Cannot write to this path. It is not within the active workspace.");
            }

            return null;
        }

        /// <summary>
        /// Uses 1024-based units with one decimal: 1023 stays '1023 bytes', 1536 gives '1.5 KB',
        /// and 3145728 gives '3.0 MB'.
        /// </summary>
        private static string FormatSize(long bytes)
        {
            if (bytes < 1024) return $"{bytes} bytes";
            if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
            return $"{bytes / (1024.0 * 1024.0):F1} MB";
        }
    }

    /// <summary>
    /// Path and Content carry Required attributes, and ExecuteAsync also checks both itself before
    /// using them.
    /// </summary>
    public sealed class WriteParams
    {
        [Required]
        [Description("Path to file to write")]
        public string Path { get; set; }

        [Required]
        [Description("Content to write to the file")]
        public string Content { get; set; }

        [Description("Fail if file already exists (default: false)")]
        public bool FailIfExists { get; set; } = false;

        /// <summary>
        /// Defaults to true, so missing parent directories are created unless the caller opts out.
        /// </summary>
        [Description("Create parent directories if needed (default: true)")]
        public bool CreateDirectories { get; set; } = true;
    }
}
