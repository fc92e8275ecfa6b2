/*
 * Searches file contents with a regular expression, either in one file or across a directory tree,
 * and returns the hits grouped by path, along with structured metadata. ExecuteAsync checks the
 * pattern, resolves the path (through the workspace manager when one is set) and builds a Regex
 * with a per-match timeout. For a directory, it then picks files with either a glob matcher or a
 * depth-limited recursive walk, and skips files by extension and size. SearchFileAsync appends
 * into one shared results list until maxMatches is reached, so the cap holds across all files
 * together. GetActionSummary turns a call into a short read-action record, while GrepParams
 * carries the inputs and GrepMatch holds one hit with optional context lines.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.RegularExpressions;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.FileSystem;
using IF.Assistant.Abstractions.Activity;
using IF.Assistant.Core.Polyfills;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.Assistant.Core.Tools;

/// <summary>
/// SP-047 Phase E: LocalOnly — runs local regex against local files only; never reaches out to a remote LLM.
/// </summary>
[LocalOnly]
public sealed class GrepTool : ToolBase<GrepParams>, IToolWithActionSummary, IUntrustedOutput
{
    private readonly IUnifiedWorkspaceManager? _workspaceManager;
    private readonly UnifiedWorkspace? _scopedWorkspace;
    private readonly ILogger<GrepTool> _logger;

    /// <summary>
    /// Matches two quantifier tokens (+, *, ? or a {n,m} count) that follow each other with only
    /// whitespace between them, as in "a+*" or "x{2} {3}"; a pattern containing such a pair is
    /// refused before any Regex is built.
    /// </summary>
    private static readonly Regex NestedQuantifierPattern =
        new(@"(\+|\*|\?|\{[0-9,]+\})\s*(\+|\*|\?|\{[0-9,]+\})", RegexOptions.Compiled);

    /// <summary>
    /// Bounds only the directory walk below; a single-file search is limited just by the caller's
    /// token.
    /// </summary>
    private static readonly TimeSpan GlobalOperationTimeout = TimeSpan.FromSeconds(30);

    /// <param name="scopedWorkspace">SP-047 FT-2305: required for tool execution.</param>
    public GrepTool(IUnifiedWorkspaceManager? workspaceManager,
        ILogger<GrepTool>? logger = null,
        UnifiedWorkspace? scopedWorkspace = null)
    {
        _workspaceManager = workspaceManager;
        _scopedWorkspace = scopedWorkspace;
        _logger = logger ?? NullLogger<GrepTool>.Instance;
    }

    public override string Name => "Grep";

    public override string Description =>
        "Search file contents for text or regex patterns. Returns matching lines with file paths and line numbers. Examples: 'TODO' (find todos), 'class\\s+\\w+' (find classes), 'error' with IgnoreCase=true.";

    /// <summary>
    /// Returns null when the parameters are not GrepParams. Patterns longer than 30 characters are
    /// cut for the description, so a 40-character pattern shows its first 30 plus "...", while
    /// Details keeps the full text.
    /// </summary>
    public AssistantAction? GetActionSummary(object parameters, ToolResult result)
    {
        if (parameters is not GrepParams p) return null;

        var pattern = p.Pattern ?? "";
        var shortPattern = pattern.Length > 30 ? pattern[..30] + "..." : pattern;

        return new AssistantAction
        {
            Description = result.IsSuccess
                ? $"Searched for '{shortPattern}'"
                : $"Search failed for '{shortPattern}'",
            Category = ActionCategory.Read,
            Success = result.IsSuccess,
            Details = pattern
        };
    }

    public override async Task<ToolResult> ExecuteAsync(GrepParams parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            // Whitespace-only patterns fail here, before the quantifier check or Regex
            // construction sees them.
            if (string.IsNullOrWhiteSpace(parameters.Pattern))
                return ToolResult.Failure("Pattern is required. Example: 'TODO' to find TODO comments.");

            // ReDoS protection: reject consecutive quantifier expressions
            if (NestedQuantifierPattern.IsMatch(parameters.Pattern))
                return ToolResult.Failure("Pattern rejected: nested quantifiers detected (e.g., '(a+)+', '.*.*'). These cause catastrophic backtracking. Simplify the pattern.");

            // An empty Path becomes ".", which ResolvePath maps to the scoped workspace root or to
            // the process's current directory.
            var searchPath = string.IsNullOrWhiteSpace(parameters.Path) ? "." : parameters.Path;
            var fullPath = ResolvePath(searchPath);

            Regex regex;
            try
            {
                // The 5-second timeout makes a slow IsMatch throw RegexMatchTimeoutException
                // inside SearchFileAsync, whose catch-all swallows it, so that file just stops
                // contributing matches.
                var options = RegexOptions.Compiled;
                if (parameters.IgnoreCase)
                    options |= RegexOptions.IgnoreCase;

                // ReDoS protection: 5-second timeout on regex matching
                regex = new Regex(parameters.Pattern, options, TimeSpan.FromSeconds(5));
            }
            catch (ArgumentException ex)
            {
                // Syntax errors in the pattern surface from the Regex constructor as
                // ArgumentException and are returned to the caller rather than logged.
                return ToolResult.Failure($"Invalid regex pattern: {ex.Message}");
            }

            // MaxMatches is not clamped: with 0 the per-line loop never runs and the directory
            // loop breaks at once, so the result is the "No matches" message.
            var maxMatches = parameters.MaxMatches ?? 50;
            // Context is clamped to 0..5, so a request of 8 becomes 5 and -2 becomes 0; the same
            // applies to contextAfter.
            var contextBefore = Math.Max(0, Math.Min(parameters.ContextBefore, 5));
            var contextAfter = Math.Max(0, Math.Min(parameters.ContextAfter, 5));

            var results = new List<GrepMatch>();
            var filesSearched = 0;

            // A direct file path skips the binary-extension and size filters and the 30-second
            // limit, and counts as one file searched even if reading it fails.
            if (File.Exists(fullPath))
            {
                // Search single file
                await SearchFileAsync(fullPath, fullPath, regex, contextBefore, contextAfter, results, maxMatches, cancellationToken);
                filesSearched = 1;
            }
            else if (Directory.Exists(fullPath))
            {
                // Global operation timeout: 30s covers the entire directory search
                using var globalCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The linked source stops the walk when either the caller cancels or 30 seconds
                // pass; matches gathered so far are still reported.
                globalCts.CancelAfter(GlobalOperationTimeout);
                var ct = globalCts.Token;

                // Search directory with optional file filter
                var filesToSearch = GetFilesToSearch(fullPath, parameters.FilePattern);

                foreach (var file in filesToSearch)
                {
                    // Checked before each file, so a file already being read is allowed to finish
                    // (up to the cap) before the loop ends.
                    if (ct.IsCancellationRequested || results.Count >= maxMatches)
                        break;

                    // Skip binary files
                    if (IsBinaryFile(file))
                        continue;

                    // Skip large files (> 500KB)
                    var fileInfo = new FileInfo(file);
                    // 500 * 1024 = 512,000 bytes; larger files are skipped without being counted
                    // in filesSearched.
                    if (fileInfo.Length > 500 * 1024)
                        continue;

                    // Counted before the read, so files whose read fails or is cancelled are still
                    // included in the total.
                    filesSearched++;
                    await SearchFileAsync(file, fullPath, regex, contextBefore, contextAfter, results, maxMatches, ct);
                }
            }
            else
            {
                return ToolResult.Failure($"Path not found: {searchPath}");
            }

            if (results.Count == 0)
                return ToolResult.Success($"No matches found for '{parameters.Pattern}' in {filesSearched} files.");

            var sb = new StringBuilder();
            // Reaching the cap exactly also sets truncated, so finding exactly maxMatches hits
            // reports "50+" with the default even when nothing more exists.
            var truncated = results.Count >= maxMatches;

            sb.AppendLine($"Found {results.Count}{(truncated ? "+" : "")} matches for '{parameters.Pattern}':");
            sb.AppendLine();

            // Group by file
            var grouped = results.GroupBy(r => r.FilePath);
            foreach (var group in grouped)
            {
                sb.AppendLine($"=== {group.Key} ===");

                // Only the text output is limited to 10 matches per file; the metadata below still
                // lists every match.
                foreach (var match in group.Take(10)) // Max 10 matches per file
                {
                    if (match.ContextBefore?.Length > 0)
                    {
                        foreach (var line in match.ContextBefore)
                            sb.AppendLine($"    {line}");
                    }

                    // The line was already trimmed in SearchFileAsync; here only its display is
                    // cut to 150 characters plus "...".
                    var lineContent = match.Line.Length > 150
                        ? match.Line[..150] + "..."
                        : match.Line;
                    sb.AppendLine($"  {match.LineNumber}: {lineContent}");

                    if (match.ContextAfter?.Length > 0)
                    {
                        foreach (var line in match.ContextAfter)
                            sb.AppendLine($"    {line}");
                    }
                }

                if (group.Count() > 10)
                    sb.AppendLine($"  ... and {group.Count() - 10} more matches in this file");

                sb.AppendLine();
            }

            if (truncated)
                sb.AppendLine($"(Results truncated to {maxMatches}. Use a more specific pattern or FilePattern filter.)");

            // Metadata carries path, number and line for each match but leaves out the context
            // lines.
            return ToolResult.Success(sb.ToString(), new Dictionary<string, object>
            {
                ["matches"] = results.Select(m => new { m.FilePath, m.LineNumber, m.Line }).ToList(),
                ["totalMatches"] = results.Count,
                ["filesSearched"] = filesSearched,
                ["truncated"] = truncated
            });
        }
        catch (Exception ex)
        {
            // Also catches the InvalidOperationException from ResolvePath when a workspace manager
            // has no scoped workspace, turning it into a failure result.
            _logger.LogWarning(ex, "Grep tool error for pattern '{Pattern}'", parameters.Pattern);
            return ToolResult.Failure($"Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Reads the whole file at once and stops scanning mid-file once the shared list reaches
    /// maxMatches; any exception, including timeouts and cancellation, leaves the results gathered
    /// so far in place.
    /// </summary>
    private async Task SearchFileAsync(string filePath, string basePath, Regex regex, int contextBefore, int contextAfter, List<GrepMatch> results, int maxMatches, CancellationToken cancellationToken)
    {
        try
        {
            var lines = await Polyfill.ReadAllLinesAsync(filePath, cancellationToken);
            // Paths are shown relative to the directory that was searched; for a single-file
            // search, the base and the target are the same path.
            var relativePath = PathPolyfills.GetRelativePath(basePath, filePath);

            for (int i = 0; i < lines.Length && results.Count < maxMatches; i++)
            {
                if (regex.IsMatch(lines[i]))
                {
                    var match = new GrepMatch
                    {
                        FilePath = relativePath,
                        LineNumber = i + 1,
                        Line = lines[i].Trim()
                    };

                    if (contextBefore > 0)
                    {
                        var startIndex = Math.Max(0, i - contextBefore);
                        match.ContextBefore = lines.Skip(startIndex).Take(i - startIndex).Select(l => l.Trim()).ToArray();
                    }

                    if (contextAfter > 0)
                    {
                        var endIndex = Math.Min(lines.Length, i + 1 + contextAfter);
                        match.ContextAfter = lines.Skip(i + 1).Take(endIndex - i - 1).Select(l => l.Trim()).ToArray();
                    }

                    results.Add(match);
                }
            }
        }
        catch
        {
            // Skip files we can't read
        }
    }

    /// <summary>
    /// With a glob, the files come from the matcher minus node_modules, bin, obj and .git, then
    /// pass through PathValidation.FilterReservedPaths; without one, the recursive walk applies its
    /// own folder rules and depth limit.
    /// </summary>
    private IEnumerable<string> GetFilesToSearch(string basePath, string? filePattern)
    {
        if (!string.IsNullOrWhiteSpace(filePattern))
        {
            // Use file pattern filter
            var matcher = new Microsoft.Extensions.FileSystemGlobbing.Matcher();
            matcher.AddInclude(filePattern);
            matcher.AddExclude("**/node_modules/**");
            matcher.AddExclude("**/bin/**");
            matcher.AddExclude("**/obj/**");
            matcher.AddExclude("**/.git/**");

            var directoryInfo = new Microsoft.Extensions.FileSystemGlobbing.Abstractions.DirectoryInfoWrapper(new DirectoryInfo(basePath));
            var result = matcher.Execute(directoryInfo);

            return PathValidation.FilterReservedPaths(
                result.Files.Select(f => Path.Combine(basePath, f.Path)));
        }
        else
        {
            // "*.*" with depth 10 takes every file, up to ten folder levels below the base.
            return GetFilesRecursive(basePath, "*.*", 10);
        }
    }

    /// <summary>
    /// Recursive file enumeration with depth limit.
    /// </summary>
    private static IEnumerable<string> GetFilesRecursive(string path, string pattern, int maxDepth, int currentDepth = 0)
    {
        // Depth starts at 0 for the base, so maxDepth 10 reads eleven levels: the base plus ten
        // below it.
        if (currentDepth > maxDepth)
            yield break;

        // Files in current directory (with .context/ skipping enforced)
        foreach (var file in PathValidation.SafeGetFiles(path, pattern, SearchOption.TopDirectoryOnly))
            yield return file;

        // Recurse into subdirectories
        var subdirs = PathValidation.SafeGetDirectories(path);
        foreach (var subdir in subdirs)
        {
            var dirName = Path.GetFileName(subdir);
            // The name checks are case-sensitive, and every dot-folder except .context is skipped
            // as well.
            if (dirName is "node_modules" or "bin" or "obj" or "packages")
                continue;
            if (dirName.StartsWith(".") && dirName != ".context")
                continue;

            foreach (var file in GetFilesRecursive(subdir, pattern, maxDepth, currentDepth + 1))
                yield return file;
        }
    }

    /// <summary>
    /// Without a workspace manager the path is resolved against the process's current directory;
    /// with one, a scoped workspace must be present or the call throws.
    /// </summary>
    private string ResolvePath(string path)
    {
        if (_workspaceManager == null)
            return Path.GetFullPath(path);
        if (_scopedWorkspace == null)
            throw new InvalidOperationException(
                "GrepTool requires a scoped workspace (SP-047 FT-2305). " +
                "Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
        return _workspaceManager.ResolvePath(_scopedWorkspace, path);
    }

    /// <summary>
    /// Decides by extension alone, lowercased so ".PNG" matches; file contents are never inspected.
    /// </summary>
    private static bool IsBinaryFile(string path)
    {
        var ext = Path.GetExtension(path).ToLowerInvariant();
        var binaryExtensions = new HashSet<string>
        {
            ".exe", ".dll", ".pdb", ".obj", ".bin", ".dat",
            ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".ico", ".svg",
            ".zip", ".tar", ".gz", ".7z", ".rar",
            ".pdf", ".doc", ".docx", ".xls", ".xlsx",
            ".mp3", ".mp4", ".wav", ".avi", ".mov",
            ".ttf", ".woff", ".woff2", ".eot",
            ".nupkg", ".snupkg"
        };
        return binaryExtensions.Contains(ext);
    }
}

/// <summary>
/// Parameters for grep tool.
/// </summary>
public sealed class GrepParams
{
    /// <summary>
    /// Required and non-nullable by declaration; ExecuteAsync still rejects null or whitespace
    /// values itself.
    /// </summary>
    [Required]
    [Description("Text or regex pattern to search for")]
    public string Pattern { get; set; } = null!;

    [Description("File or directory to search (defaults to workspace root)")]
    public string? Path { get; set; }

    [Description("Glob pattern to filter files (e.g., **/*.cs, **/*.ts)")]
    public string? FilePattern { get; set; }

    [Description("Lines of context before each match (default: 0, max: 5)")]
    public int ContextBefore { get; set; }

    [Description("Lines of context after each match (default: 0, max: 5)")]
    public int ContextAfter { get; set; }

    [Description("Case insensitive search (default: false)")]
    public bool IgnoreCase { get; set; }

    /// <summary>
    /// Null means the default of 50 applied in ExecuteAsync.
    /// </summary>
    [Description("Maximum matches to return (default: 50)")]
    public int? MaxMatches { get; set; }
}

/// <summary>
/// Single grep match result.
/// </summary>
public sealed class GrepMatch
{
    public string FilePath { get; set; } = "";
    public int LineNumber { get; set; }
    public string Line { get; set; } = "";
    /// <summary>
    /// Left null when context was not requested; it holds fewer lines than requested near the start
    /// or end of a file.
    /// </summary>
    public string[]? ContextBefore { get; set; }
    public string[]? ContextAfter { get; set; }
}
