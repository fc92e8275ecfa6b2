/*
 * Lists file paths under a starting directory that match a glob pattern, using the Matcher from
 * Microsoft.Extensions.FileSystemGlobbing. ExecuteAsync checks the pattern and resolves the start
 * folder through ResolvePath. ResolvePath uses either the workspace manager with the scoped
 * workspace, or a plain full path when there is no manager. ExecuteAsync then adds include and
 * exclude rules and drops Windows reserved names. Unless IncludeHidden is set, it also drops
 * dot-prefixed segments through IsHiddenPath. It caps the list and returns both readable text and
 * structured metadata. The work runs synchronously and is wrapped in completed tasks.
 * GetActionSummary condenses the pattern into a Search action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.FileSystemGlobbing.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Finds files by glob pattern and returns their paths.
    /// </summary>
    [LocalOnly]
    [ExecuteWhileSpeaking]
    public sealed class GlobTool : ToolBase<GlobParams>, IToolWithActionSummary, ITool, IUntrustedOutput
    {
        /// <summary>
        /// Cap used when the caller leaves MaxResults null.
        /// </summary>
        private const int DefaultMaxResults = 100;

        /// <summary>
        /// When this is null, paths resolve against the process's current directory. When it is
        /// set, a scoped workspace is also required, as enforced in ResolvePath.
        /// </summary>
        private readonly IUnifiedWorkspaceManager? _workspaceManager;
        private readonly UnifiedWorkspace? _scopedWorkspace;
        private readonly ILogger<GlobTool> _logger;

        /// <summary>
        /// Creates the tool with an optional scoped workspace.
        /// </summary>
        public GlobTool(
            IUnifiedWorkspaceManager workspaceManager,
            ILogger<GlobTool>? logger = null,
            UnifiedWorkspace? scopedWorkspace = null)
        {
            _workspaceManager = workspaceManager;
            _scopedWorkspace = scopedWorkspace;
            _logger = logger ?? NullLogger<GlobTool>.Instance;
        }

        /// <inheritdoc />
        public override string Name => "Glob";

        /// <inheritdoc />
        public override string Description =>
            "Find files using glob patterns. Examples: '**/*.cs' (all C# files), 'src/**/*.ts' (TypeScript in src), '**/test*' (files starting with test). Returns file paths only, not content.";

        /// <inheritdoc />
        public AssistantAction? GetActionSummary(object parameters, ToolResult result)
        {
            if (parameters is not GlobParams glob)
            {
                return null;
            }

            // The fallback pattern is only for display; ExecuteAsync itself rejects a blank
            // pattern.
            var pattern = glob.Pattern ?? "**/*";
            // Long patterns are shortened for the description, so a 40-character pattern shows its
            // first 30 characters plus "...". Details keeps the full text.
            var shortPattern = pattern.Length > 30 ? pattern.Substring(0, 30) + "..." : pattern;

            return new AssistantAction
            {
                Description = result.IsSuccess
                    ? $"Found files matching '{shortPattern}'"
                    : $"Glob search failed for '{shortPattern}'",
                Category = ActionCategory.Search,
                Success = result.IsSuccess,
                Details = pattern
            };
        }

        /// <inheritdoc />
        public override Task<ToolResult> ExecuteAsync(
            GlobParams parameters,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var pattern = parameters.Pattern;
                if (string.IsNullOrWhiteSpace(pattern))
                {
                    return Task.FromResult(ToolResult.Failure("Pattern is required. Example: '**/*.cs' for all C# files."));
                }

                // A blank Path means ".", which resolves to the workspace root or to the current
                // directory.
                var searchPath = string.IsNullOrWhiteSpace(parameters.Path) ? "." : parameters.Path!;
                var fullPath = ResolvePath(searchPath);
                // The error echoes the caller's path rather than the resolved full path.
                if (!Directory.Exists(fullPath))
                {
                    return Task.FromResult(ToolResult.Failure("Directory not found: " + searchPath));
                }

                // A null MaxResults gives 100.
                var maxResults = parameters.MaxResults ?? DefaultMaxResults;
                var includeHidden = parameters.IncludeHidden;

                var matcher = new Matcher();
                matcher.AddInclude(pattern);
                // These build and dependency folders are skipped only together with hidden
                // entries, so IncludeHidden=true also searches inside them.
                if (!includeHidden)
                {
                    matcher.AddExclude("**/node_modules/**");
                    matcher.AddExclude("**/bin/**");
                    matcher.AddExclude("**/obj/**");
                    matcher.AddExclude("**/.git/**");
                    matcher.AddExclude("**/packages/**");
                }

                // Wraps the real directory so the Matcher can walk the disk.
                var directory = new DirectoryInfoWrapper(new DirectoryInfo(fullPath));

                // Take one more than the limit so truncation can be detected.
                var files = matcher.Execute(directory).Files
                    .Select(match => match.Path)
                    .Where(file => !PathValidation.IsWindowsReservedName(file))
                    .Where(file => includeHidden || !IsHiddenPath(file))
                    .Take(maxResults + 1)
                    .ToList();

                // One extra match is taken to detect overflow. With a cap of 100, finding 101 sets
                // truncated and trims the list to 100, while exactly 100 matches leaves truncated
                // false.
                var truncated = files.Count > maxResults;
                if (truncated)
                {
                    files = files.Take(maxResults).ToList();
                }

                if (files.Count == 0)
                {
                    return Task.FromResult(ToolResult.Success($"No files found matching '{pattern}' in {searchPath}"));
                }

                var output = new StringBuilder();
                // The "+" marks a capped list, for example "Found 100+ files".
                output.AppendLine($"Found {files.Count}{(truncated ? "+" : "")} files matching '{pattern}':");
                output.AppendLine();
                foreach (var file in files)
                {
                    output.AppendLine(file);
                }

                if (truncated)
                {
                    output.AppendLine();
                    output.AppendLine($"(Results truncated to {maxResults}. Use a more specific pattern to see more.)");
                }

                // totalMatches is the number returned after trimming, not the number of matches on
                // disk.
                return Task.FromResult(ToolResult.Success(
                    output.ToString(),
                    new Dictionary<string, object>
                    {
                        ["files"] = files,
                        ["totalMatches"] = files.Count,
                        ["truncated"] = truncated
                    }));
            }
            catch (Exception ex)
            {
                // This also catches the InvalidOperationException from ResolvePath, so a missing
                // scoped workspace comes back as an "Error: ..." failure.
                _logger.LogWarning(ex, "Glob tool error for pattern '{Pattern}'", parameters.Pattern);
                return Task.FromResult(ToolResult.Failure("Error: " + ex.Message));
            }
        }

        /// <summary>
        /// Chooses the root: without a manager the path is made absolute from the current
        /// directory; with a manager it is resolved inside the scoped workspace.
        /// </summary>
        private string ResolvePath(string path)
        {
            if (_workspaceManager is null)
            {
                return Path.GetFullPath(path);
            }

            if (_scopedWorkspace is null)
            {
                // A manager with no scoped workspace is rejected rather than picking a default
                // root.
                throw new InvalidOperationException(
                    "GlobTool requires a scoped workspace (SP-047 FT-2305). Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
            }

            return _workspaceManager.ResolvePath(_scopedWorkspace, path);
        }

        /// <summary>
        /// Treats any path segment that starts with "." as hidden, except exactly ".context". So
        /// "src/.vs/a.json" is hidden, ".context/current/feedback.md" is kept and ".contextual/a"
        /// is hidden. Both separator kinds are split so the check does not depend on the platform.
        /// </summary>
        private static bool IsHiddenPath(string path)
        {
            return path
                .Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })
                .Any(segment => segment.StartsWith(".") && segment != ".context");
        }
    }

    /// <summary>
    /// Parameters for the Glob tool.
    /// </summary>
    public sealed class GlobParams
    {
        /// <summary>
        /// Glob pattern to match files.
        /// </summary>
        [Required]
        [Description("Glob pattern (e.g., **/*.cs, src/**/*.ts, **/test*)")]
        public string Pattern { get; set; } = null!;

        /// <summary>
        /// Starting path for the search. Defaults to workspace root.
        /// </summary>
        [Description("Starting directory (defaults to workspace root)")]
        public string? Path { get; set; }

        /// <summary>
        /// Maximum number of results to return.
        /// </summary>
        [Description("Maximum results to return (default: 100)")]
        public int? MaxResults { get; set; }

        /// <summary>
        /// Whether to include hidden files and directories.
        /// </summary>
        [Description("Include hidden files/directories (default: false)")]
        public bool IncludeHidden { get; set; }
    }
}
