/*
 * Lists files under a directory that match a glob pattern, using the FileSystemGlobbing Matcher.
 * ExecuteAsync resolves the start directory through the workspace manager and scoped workspace
 * when a manager exists, otherwise against the current directory. It adds the pattern and, unless
 * hidden files are requested, excludes common dependency and build folders. The matcher's relative
 * paths are then filtered for reserved device names and dot-prefixed segments, capped, and
 * returned as a text listing plus a metadata dictionary. GetActionSummary shortens the pattern for
 * display and keeps it whole in Details.
 */
namespace IF.Assistant.Core.Tools;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text;
using Abstractions;
using Abstractions.Activity;
using Abstractions.FileSystem;
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.FileSystemGlobbing.Abstractions;
using Microsoft.Extensions.Logging;

/// <summary>
/// Tool for finding files using glob patterns.
/// Supports patterns like "**/*.cs", "src/**/*.json", etc.
/// </summary>
[LocalOnly]
[ExecuteWhileSpeaking] // Can run while TTS is playing
public sealed class GlobTool : ToolBase<GlobParams>, IToolWithActionSummary
{
    private readonly IUnifiedWorkspaceManager? _workspaceManager;
    private readonly UnifiedWorkspace? _scopedWorkspace;
    private readonly ILogger<GlobTool> _logger;

    public GlobTool(
        IUnifiedWorkspaceManager? workspaceManager,
        ILogger<GlobTool>? logger = null,
        UnifiedWorkspace? scopedWorkspace = null)
    {
        _workspaceManager = workspaceManager;
        _scopedWorkspace = scopedWorkspace;
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<GlobTool>.Instance;
    }

    public override string Name => "Glob";

    public override string Description =>
        "Find files using glob patterns. Examples: '**/*.cs' (all C# files), 'src/**/*.ts' (TypeScript in src), '**/test*' (files starting with test). Returns file paths only, not content.";

    /// <inheritdoc />
    public AssistantAction? GetActionSummary(object parameters, ToolResult result)
    {
        if (parameters is not GlobParams p) return null;

        // The fallback covers a null Pattern when the summary is built for a failed call.
        var pattern = p.Pattern ?? "**/*";
        // For example, a 40-character pattern is shown as its first 30 characters plus "...".
        var displayPattern = pattern.Length > 30
            ? pattern[..30] + "..."
            : pattern;

        return new AssistantAction
        {
            Description = result.IsSuccess
                ? $"Found files matching '{displayPattern}'"
                : $"Glob search failed for '{displayPattern}'",
            Category = ActionCategory.Search,
            Success = result.IsSuccess,
            Details = pattern
        };
    }

    /// <summary>
    /// All work here is synchronous, and every outcome is wrapped with Task.FromResult.
    /// </summary>
    public override Task<ToolResult> ExecuteAsync(GlobParams parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            var pattern = parameters.Pattern;
            if (string.IsNullOrWhiteSpace(pattern))
            {
                return Task.FromResult(ToolResult.Failure("Pattern is required. Example: '**/*.cs' for all C# files."));
            }

            // A blank Path becomes ".", which still goes through ResolvePath, so with a manager it
            // resolves relative to the scoped workspace.
            var startPath = string.IsNullOrWhiteSpace(parameters.Path) ? "." : parameters.Path;
            var resolvedPath = ResolvePath(startPath);

            if (!Directory.Exists(resolvedPath))
            {
                return Task.FromResult(ToolResult.Failure($"Directory not found: {startPath}"));
            }

            // Defaults to 100 matches when not given.
            var maxResults = parameters.MaxResults ?? 100;
            var includeHidden = parameters.IncludeHidden;

            // Create matcher with pattern
            var matcher = new Matcher();

            // Add the include pattern
            matcher.AddInclude(pattern);

            // Exclude common dependency and build directories by default
            if (!includeHidden)
            {
                // These excludes and the dot-segment filter below are both switched off by
                // IncludeHidden.
                matcher.AddExclude("**/node_modules/**");
                matcher.AddExclude("**/bin/**");
                matcher.AddExclude("**/obj/**");
                matcher.AddExclude("**/.git/**");
                matcher.AddExclude("**/packages/**");
            }

            // Execute the glob
            var directoryInfo = new DirectoryInfoWrapper(new DirectoryInfo(resolvedPath));
            var matchResult = matcher.Execute(directoryInfo);

            // Get file paths
            var files = matchResult.Files
                .Select(f => f.Path)
                .Where(f => !PathValidation.IsWindowsReservedName(f)) // Filter Windows reserved names
                .Where(f => includeHidden || !IsHiddenPath(f))
                .Take(maxResults + 1) // Take one extra to detect truncation
                .ToList();

            // For example, with maxResults 100 and 101 paths collected, the list is trimmed to 100
            // and the header reads "Found 100+ files".
            var truncated = files.Count > maxResults;
            if (truncated)
            {
                files = files.Take(maxResults).ToList();
            }

            // No matches is still a success, returned as a plain message without the metadata
            // dictionary.
            if (files.Count == 0)
            {
                return Task.FromResult(ToolResult.Success($"No files found matching '{pattern}' in {startPath}"));
            }

            // Format output
            var sb = new StringBuilder();
            sb.AppendLine($"Found {files.Count}{(truncated ? "+" : "")} files matching '{pattern}':");
            sb.AppendLine();

            foreach (var file in files)
            {
                sb.AppendLine(file);
            }

            if (truncated)
            {
                sb.AppendLine();
                sb.AppendLine($"(Results truncated to {maxResults}. Use a more specific pattern to see more.)");
            }

            // totalMatches is the count after capping, not the full number of matches on disk.
            return Task.FromResult(ToolResult.Success(
                sb.ToString(),
                new Dictionary<string, object?>
                {
                    ["files"] = files,
                    ["totalMatches"] = files.Count,
                    ["truncated"] = truncated
                }));
        }
        catch (Exception ex)
        {
            // Also catches the missing-workspace error thrown by ResolvePath.
            _logger.LogWarning(ex, "Glob tool error for pattern '{Pattern}'", parameters.Pattern);
            return Task.FromResult(ToolResult.Failure($"Error: {ex.Message}"));
        }
    }

    /// <summary>
    /// Same rules as the edit tool: the current directory without a manager, and a required scoped
    /// workspace with one.
    /// </summary>
    private string ResolvePath(string path)
    {
        if (_workspaceManager == null)
        {
            return Path.GetFullPath(path);
        }

        // The scoped UnifiedWorkspace is ctor-injected.
        var workspace = _scopedWorkspace ?? throw new InvalidOperationException(
            "GlobTool requires a scoped workspace (SP-047 FT-2305). Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
        return _workspaceManager.ResolvePath(workspace, path);
    }

    /// <summary>
    /// For example, "src/.hidden/a.cs" counts as hidden, while ".context/notes.md" does not, since
    /// that one segment is exempt.
    /// </summary>
    private static bool IsHiddenPath(string path)
    {
        // Check if any part of the path is hidden (starts with .)
        return path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .Any(segment => segment.StartsWith(".") && segment != ".context");
    }
}

/// <summary>
/// Parameters for the Glob tool.
/// </summary>
public sealed class GlobParams
{
    /// <summary>
    /// The null! initializer only silences warnings; ExecuteAsync rejects a blank pattern itself.
    /// </summary>
    [Required]
    [Description("Glob pattern (e.g., **/*.cs, src/**/*.ts, **/test*)")]
    public string Pattern { get; set; } = null!;

    /// <summary>
    /// Resolved the same way as the edit tool's paths; a blank value means ".".
    /// </summary>
    [Description("Starting directory (defaults to workspace root)")]
    public string? Path { get; set; }

    /// <summary>
    /// Null means 100.
    /// </summary>
    [Description("Maximum results to return (default: 100)")]
    public int? MaxResults { get; set; }

    [Description("Include hidden files/directories (default: false)")]
    public bool IncludeHidden { get; set; } = false;
}
