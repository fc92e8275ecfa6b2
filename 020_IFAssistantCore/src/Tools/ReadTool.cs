using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Activity;
using IF.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

#if !NET5_0_OR_GREATER
using Polyfills;
#endif

namespace IF.Assistant.Core.Tools
{
    /// <summary>
    /// Tool for reading file contents using CSV unified workspace.
    /// Supports reading entire files or specific ranges for efficiency.
    /// </summary>
    [LocalOnly("Reads local file contents - sensitive data must stay on-device")]
    public sealed class ReadTool : ToolBase<ReadParams>, IToolWithActionSummary, IUntrustedOutput
    {
        private readonly IUnifiedWorkspaceManager? _workspaceManager;
        private readonly UnifiedWorkspace? _scopedWorkspace;
        private readonly ILogger<ReadTool> _logger;

        // Line limits for efficiency
        private const int MaxLinesDefault = 500;
        private const int MaxLineLength = 2000;

        public ReadTool(IUnifiedWorkspaceManager? workspaceManager, ILogger<ReadTool>? logger = null, UnifiedWorkspace? scopedWorkspace = null)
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
            var args = parameters as ReadParams;
            if (args == null) return null;

            var fileName = string.IsNullOrEmpty(args.Path) ? "unknown" : Path.GetFileName(args.Path);
            var charCount = result.Value?.ToString()?.Length ?? 0;

            return new AssistantAction
            {
                Description = result.IsSuccess
                    ? $"Read {fileName} ({FormatSize(charCount)})"
                    : $"Failed to read {fileName}",
                Category = ActionCategory.Search,
                Success = result.IsSuccess,
                Details = args.Path
            };
        }

        public override async Task<ToolResult> ExecuteAsync(ReadParams parameters, CancellationToken cancellationToken = default)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(parameters.Path))
                {
                    return ToolResult.Failure("Path is required.");
                }

                // SEC-FIX 2026-04-21 (VEIL F3-004): block Windows reserved device names.
                if (PathValidation.IsWindowsReservedName(parameters.Path))
                {
                    return ToolResult.Failure($"Invalid path: '{parameters.Path}' is a reserved Windows device name.");
                }

                var path = ResolvePath(parameters.Path);

                // Check if path is a directory (Read only works on files)
                if (Directory.Exists(path))
                {
                    return ToolResult.Failure($"'{parameters.Path}' is a directory. Use Glob tool to list files or LS tool to list directory contents.");
                }

                if (!File.Exists(path))
                {
                    return ToolResult.Failure($"File not found: {parameters.Path}");
                }

                var fileInfo = new FileInfo(path);
                var allLines = await Polyfill.ReadAllLinesAsync(path, cancellationToken);
                var totalLines = allLines.Length;

                // Calculate range
                var startIndex = Math.Max(0, (parameters.Offset ?? 1) - 1);
                var lineCount = parameters.Limit ?? MaxLinesDefault;

                if (startIndex >= totalLines)
                {
                    return ToolResult.Failure($"Offset {parameters.Offset} exceeds file length ({totalLines} lines).");
                }

                var endIndex = Math.Min(startIndex + lineCount, totalLines);
                var selectedLines = allLines.Skip(startIndex).Take(endIndex - startIndex).ToArray();
                var truncated = endIndex < totalLines;

                // Format with line numbers
                var sb = new StringBuilder();
                var lineNumber = startIndex + 1;
                for (int i = 0; i < selectedLines.Length; i++)
                {
                    var line = lineNumber + i;
                    var content = selectedLines[i];

                    // Truncate very long lines
                    if (content.Length > MaxLineLength)
                    {
                        content = content[..MaxLineLength] + "... [truncated]";
                    }

                    sb.AppendLine($"{line,6}│ {content}");
                }

                if (truncated)
                {
                    sb.AppendLine();
                    sb.AppendLine($"[Showing lines {lineNumber}-{endIndex} of {totalLines}. Use Offset/Limit for more.]");
                }

                return ToolResult.Success(sb.ToString(), new Dictionary<string, object?>
                {
                    ["totalLines"] = totalLines,
                    ["startLine"] = lineNumber,
                    ["endLine"] = endIndex,
                    ["truncated"] = truncated,
                    ["fileSizeBytes"] = fileInfo.Length
                });
            }
            catch (FileNotFoundException)
            {
                return ToolResult.Failure($"File not found: {parameters.Path}");
            }
            catch (UnauthorizedAccessException ex)
            {
                return ToolResult.Failure($"Access denied: {ex.Message}");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Read tool error for '{Path}'", parameters.Path);
                return ToolResult.Failure($"Error reading file: {ex.Message}");
            }
        }

        private string ResolvePath(string path)
        {
            // W-320 FT-2305 SP-047 Phase 2: path resolution goes through the
            // scoped UnifiedWorkspace. CSV-only mode (no workspace manager)
            // falls back to a raw absolute-path resolve — the ScriptDirectory
            // / ProjectsRoot split is retired (G-003).
            if (_workspaceManager is null)
            {
                return Path.GetFullPath(path);
            }
            if (_scopedWorkspace is null)
            {
                throw new InvalidOperationException(
                    "ReadTool requires a scoped workspace (SP-047 FT-2305). Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
            }
            return _workspaceManager.ResolvePath(_scopedWorkspace, path);
        }

        private static string FormatSize(int chars)
        {
            if (chars < 1000) return $"{chars} chars";
            if (chars < 1000000) return $"{chars / 1000.0:F1}KB";
            return $"{chars / 1000000.0:F1}MB";
        }
    }

    /// <summary>
    /// Parameters for Read tool.
    /// </summary>
    public sealed class ReadParams
    {
        [Required]
        [Description("Path to file to read")]
        public string? Path { get; set; }

        [Description("Starting line number (1-based, default: 1)")]
        public int? Offset { get; set; }

        [Description("Number of lines to read (default: 500)")]
        public int? Limit { get; set; }
    }
}
