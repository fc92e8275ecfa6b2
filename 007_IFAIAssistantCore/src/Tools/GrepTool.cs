/*
 * Searches text files under a workspace path for lines matching a regular expression and returns
 * them as grouped text plus a structured list. ExecuteAsync validates the pattern, resolves the
 * path through the workspace manager, and then searches either one named file or a filtered walk
 * of a directory tree. SearchFileAsync appends matches into a shared list that every file adds to,
 * and each loop stops once the cap is reached. A linked token adds a 30-second deadline to the
 * caller's token; when it fires, partial results are returned with a note saying the search was
 * cut short.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Core.Polyfills;
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.FileSystemGlobbing.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Search file contents for text or regex patterns.
    /// Returns matching lines with file path and line number.
    /// </summary>
    [LocalOnly]
    public sealed class GrepTool : ToolBase<GrepParams>, IToolWithActionSummary, IUntrustedOutput
    {
        private readonly IUnifiedWorkspaceManager _workspaceManager;
        private readonly ILogger<GrepTool> _logger;
        /// <summary>
        /// May hold null, because the constructor stores the optional argument as is; ResolvePath
        /// checks it before use.
        /// </summary>
        private readonly UnifiedWorkspace _scopedWorkspace;
        /// <summary>
        /// Upper bound on MaxMatches: a request for 1000 is clamped to 500.
        /// </summary>
        private const int MaxMatchesCap = 500;

        // Rejects patterns where two quantifiers follow each other, a common source of
        // catastrophic backtracking.
        private static readonly Regex NestedQuantifierPattern = new Regex(
            @"(\+|\*|\?|\{[0-9,]+\})\s*(\+|\*|\?|\{[0-9,]+\})",
            RegexOptions.Compiled);

        // Overall deadline for one search; when it expires the results found so far are returned.
        private static readonly TimeSpan GlobalOperationTimeout = TimeSpan.FromSeconds(30);

        // Largest file Grep reads when it is named directly.
        private const long MaxSingleFileBytes = 10 * 1024 * 1024;

        // Directory walks read every file in the tree, so they are held to less than a directly named file.
        private const long MaxDirectoryFileBytes = 512_000;

        /// <summary>
        /// Both the scoped workspace and the logger are optional; a missing logger is replaced with
        /// the no-op NullLogger so later logging needs no null check.
        /// </summary>
        public GrepTool(IUnifiedWorkspaceManager workspaceManager, ILogger<GrepTool>? logger = null,
            UnifiedWorkspace? scopedWorkspace = null)
        {
            _workspaceManager = workspaceManager;
            _scopedWorkspace = scopedWorkspace!;
            _logger = logger ?? NullLogger<GrepTool>.Instance;
        }

        public override string Name => "Grep";
        public override string Description =>
            "Search file contents for text or regex patterns. Returns matching lines with file paths and line numbers. Examples: 'TODO' (find todos), 'class\\s+\\w+' (find classes), 'error' with IgnoreCase=true.";

        /// <summary>
        /// Builds the activity entry for a call; parameters of any other type yield null. A
        /// 40-character pattern is shown as its first 30 characters plus "...", while Details keeps
        /// the full pattern.
        /// </summary>
        public AssistantAction? GetActionSummary(object parameters, ToolResult result)
        {
            if (parameters is not GrepParams p) return null;

            var patternPreview = p.Pattern ?? "";
            var shortPattern = patternPreview.Length > 30 ? patternPreview.Substring(0, 30) + "..." : patternPreview;

            return new AssistantAction
            {
                Description = result.IsSuccess ? $"Searched for '{shortPattern}'" : $"Search failed for '{shortPattern}'",
                Category = ActionCategory.SearchedContent,
                Success = result.IsSuccess,
                Details = patternPreview
            };
        }

        public override async Task<ToolResult> ExecuteAsync(GrepParams parameters, CancellationToken cancellationToken = default)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(parameters.Pattern))
                {
                    return ToolResult.Failure("Pattern is required. Example: 'TODO' to find TODO comments.");
                }

                // This screen runs on the raw pattern text before the Regex is built, so a
                // rejected pattern never reaches the Regex constructor.
                if (NestedQuantifierPattern.IsMatch(parameters.Pattern))
                {
                    return ToolResult.Failure(
                        "Pattern rejected: nested quantifiers detected (e.g., '(a+)+', '.*.*'). " +
                        "These cause catastrophic backtracking. Simplify the pattern.");
                }

                var basePath = string.IsNullOrWhiteSpace(parameters.Path) ? "." : parameters.Path;
                // ResolvePath can throw when the scoped workspace is missing; the outer catch
                // turns that into a failure result.
                var resolvedPath = ResolvePath(basePath);

                var regexOptions = RegexOptions.Compiled;
                if (parameters.IgnoreCase) regexOptions |= RegexOptions.IgnoreCase;

                Regex regex;
                try
                {
                    // Each match attempt is also limited to 5 seconds. A
                    // RegexMatchTimeoutException raised later inside SearchFileAsync is swallowed
                    // there, and that file simply contributes no matches.
                    regex = new Regex(parameters.Pattern, regexOptions, TimeSpan.FromSeconds(5));
                }
                catch (ArgumentException ex)
                {
                    return ToolResult.Failure($"Invalid regex pattern: {ex.Message}");
                }

                // Clamps the cap to the range 1 to 500: null becomes 50, 0 becomes 1, and 1000
                // becomes 500.
                var maxMatches = Math.Max(1, Math.Min(parameters.MaxMatches ?? 50, MaxMatchesCap));
                // Context widths are clamped to 0 to 5 lines each: 8 becomes 5 and -2 becomes 0.
                var contextBefore = Math.Max(0, Math.Min(parameters.ContextBefore, 5));
                var contextAfter = Math.Max(0, Math.Min(parameters.ContextAfter, 5));

                // One list is shared by every SearchFileAsync call, so the cap counts matches
                // across all files, not per file.
                var results = new List<GrepMatch>();
                var filesSearched = 0;
                var skippedLarge = 0;

                // The search runs under a global deadline linked to the caller's token: when the deadline
                // expires the walk stops and what was found so far is returned with the cut named.
                using var globalCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                globalCts.CancelAfter(GlobalOperationTimeout);
                var effectiveCt = globalCts.Token;

                // A directly named file skips the binary-extension check and uses the 10 MB
                // ceiling, not the directory ceiling.
                if (File.Exists(resolvedPath))
                {
                    // A directly named file is read whole, up to the single-file ceiling; past it the
                    // answer says so and points at Read.
                    var fileSize = new FileInfo(resolvedPath).Length;
                    if (fileSize > MaxSingleFileBytes)
                    {
                        // Integer division rounds the reported size down, so a 12.5 MB file is
                        // reported as 12 MB.
                        return ToolResult.Failure(
                            $"File is {fileSize / (1024 * 1024)} MB; Grep reads at most " +
                            $"{MaxSingleFileBytes / (1024 * 1024)} MB. Use Read with an offset to page through it.");
                    }

                    await SearchFileAsync(resolvedPath, resolvedPath, regex, contextBefore,
                        contextAfter, results, maxMatches, effectiveCt);
                    filesSearched = 1;
                }
                else if (Directory.Exists(resolvedPath))
                {
                    // The walk is lazy in the recursive branch, so breaking out of the loop below
                    // also stops directory enumeration.
                    var filesToSearch = GetFilesToSearch(resolvedPath, parameters.FilePattern);

                    foreach (var file in filesToSearch)
                    {
                        // Checked before each file, so a deadline or a full cap stops the walk
                        // between files; SearchFileAsync checks again between lines.
                        if (effectiveCt.IsCancellationRequested || results.Count >= maxMatches) break;
                        if (IsBinaryFile(file)) continue;

                        // Files over the directory ceiling are skipped and counted rather than stopping
                        // the walk; the result names how many were skipped.
                        if (new FileInfo(file).Length > MaxDirectoryFileBytes)
                        {
                            skippedLarge++;
                            continue;
                        }

                        filesSearched++;
                        await SearchFileAsync(file, resolvedPath, regex, contextBefore, contextAfter,
                            results, maxMatches, effectiveCt);
                    }
                }
                else
                {
                    return ToolResult.Failure($"Path not found: {basePath}");
                }

                // A deadline that ran out is reported, so partial results are not read as a complete search.
                var timedOut = globalCts.IsCancellationRequested && !cancellationToken.IsCancellationRequested;
                // A caller cancellation throws here, and the outer catch reports it as a failure
                // rather than returning partial results.
                cancellationToken.ThrowIfCancellationRequested();

                var timeoutNote = timedOut
                    ? $" Stopped after {GlobalOperationTimeout.TotalSeconds:0} s; narrow the path or pattern to search the rest."
                    : "";

                if (skippedLarge > 0)
                {
                    // This reuses the note string, so a timeout notice and a skipped-file notice
                    // can both appear in the header.
                    timeoutNote +=
                        $" Skipped {skippedLarge} file(s) over {MaxDirectoryFileBytes / 1024} KB; grep one by its path to search it (up to {MaxSingleFileBytes / (1024 * 1024)} MB).";
                }

                if (results.Count == 0)
                {
                    return ToolResult.Success($"No matches found for '{parameters.Pattern}' in {filesSearched} files.{timeoutNote}");
                }

                var sb = new StringBuilder();
                // The walk cannot tell whether more matches exist beyond the cap, so reaching the
                // cap is enough to set this flag.
                var wasTruncated = results.Count >= maxMatches;

                // A "+" follows the count when the cap was hit or the deadline fired, marking the
                // number as a lower bound.
                sb.AppendLine($"Found {results.Count}{(wasTruncated || timedOut ? "+" : "")} matches for '{parameters.Pattern}':{timeoutNote}");
                sb.AppendLine();

                // Group by file
                var byFile = results.GroupBy(r => r.FilePath);
                foreach (var fileGroup in byFile)
                {
                    sb.AppendLine($"=== {fileGroup.Key} ===");

                    // The text view shows only 10 matches per file, but the structured "matches"
                    // list below still holds every match found.
                    foreach (var match in fileGroup.Take(10)) // Max 10 matches per file
                    {
                        if (match.ContextBefore is { Length: > 0 })
                        {
                            foreach (var ctx in match.ContextBefore)
                            {
                                sb.AppendLine($"    {ctx}");
                            }
                        }

                        // Lines are already trimmed; anything over 150 characters is cut to its
                        // first 150 plus "...".
                        var lineContent = match.Line.Length > 150 ? match.Line.Substring(0, 150) + "..." : match.Line;
                        sb.AppendLine($"  {match.LineNumber}: {lineContent}");

                        if (match.ContextAfter is { Length: > 0 })
                        {
                            foreach (var ctx in match.ContextAfter)
                            {
                                sb.AppendLine($"    {ctx}");
                            }
                        }
                    }

                    if (fileGroup.Count() > 10)
                    {
                        sb.AppendLine($"  ... and {fileGroup.Count() - 10} more matches in this file");
                    }

                    sb.AppendLine();
                }

                if (wasTruncated)
                {
                    sb.AppendLine($"(Results truncated to {maxMatches}. Use a more specific pattern or FilePattern filter.)");
                }

                // The structured form holds no context lines. Its totalMatches is the full count,
                // which can exceed what the text shows per file.
                var structured = new Dictionary<string, object>
                {
                    ["matches"] = results.Select(m => new { m.FilePath, m.LineNumber, m.Line }).ToList(),
                    ["totalMatches"] = results.Count,
                    ["filesSearched"] = filesSearched,
                    ["truncated"] = wasTruncated
                };

                return ToolResult.Success(sb.ToString(), structured);
            }
            catch (Exception ex)
            {
                // Every exception, including cancellation and workspace errors, ends here as a
                // failure result instead of propagating to the caller.
                _logger.LogWarning(ex, "Grep tool error for pattern '{Pattern}'", parameters.Pattern);
                return ToolResult.Failure($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the whole file into memory, then tests line by line, stopping when the shared list
        /// reaches maxMatches. FilePath is made relative to basePath; for a directly named file
        /// basePath is the file itself.
        /// </summary>
        private async Task SearchFileAsync(string filePath, string basePath, Regex regex, int contextBefore,
            int contextAfter, List<GrepMatch> results, int maxMatches, CancellationToken cancellationToken)
        {
            try
            {
                var lines = await Polyfill.ReadAllLinesAsync(filePath, cancellationToken);
                var relativePath = PathPolyfills.GetRelativePath(basePath, filePath);

                for (int i = 0; i < lines.Length && results.Count < maxMatches; i++)
                {
                    if (cancellationToken.IsCancellationRequested) break;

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
                            var startIdx = Math.Max(0, i - contextBefore);
                            // With i = 2 and contextBefore = 5, startIdx is 0, so indices 0 and 1
                            // are taken; near the top of a file there are simply fewer lines.
                            match.ContextBefore = lines.Skip(startIdx).Take(i - startIdx).Select(l => l.Trim()).ToArray();
                        }

                        if (contextAfter > 0)
                        {
                            var endIdx = Math.Min(lines.Length, i + 1 + contextAfter);
                            // With 10 lines, i = 8 and contextAfter = 5, endIdx is min(10, 14) =
                            // 10, so only index 9 is taken.
                            match.ContextAfter = lines.Skip(i + 1).Take(endIdx - i - 1).Select(l => l.Trim()).ToArray();
                        }

                        results.Add(match);
                    }
                }
            }
            catch
            {
                // Skip files that can't be read
            }
        }

        /// <summary>
        /// With a glob, the listed folders are excluded at any depth and the matched paths go
        /// through PathValidation.FilterReservedPaths; without one, the bounded recursive walk is
        /// used.
        /// </summary>
        private IEnumerable<string> GetFilesToSearch(string basePath, string? filePattern)
        {
            if (!string.IsNullOrWhiteSpace(filePattern))
            {
                // Use glob pattern
                var matcher = new Matcher();
                matcher.AddInclude(filePattern);

                // Add common exclusions
                matcher.AddExclude("**/node_modules/**");
                matcher.AddExclude("**/bin/**");
                matcher.AddExclude("**/obj/**");
                matcher.AddExclude("**/.git/**");

                // Matcher.Execute runs the whole glob match up front, before ExecuteAsync gets a
                // chance to check the deadline.
                var matches = matcher.Execute(new DirectoryInfoWrapper(new DirectoryInfo(basePath)));
                return PathValidation.FilterReservedPaths(matches.Files.Select(f => Path.Combine(basePath, f.Path)));
            }
            else
            {
                // Get common code files - bounded depth to prevent runaway walks
                return GetFilesRecursive(basePath, "*.*", maxDepth: 10);
            }
        }

        /// <summary>
        /// A depth-first iterator: files in a folder are yielded before its subfolders. The root is
        /// depth 0, so maxDepth 10 reaches 11 levels.
        /// </summary>
        private static IEnumerable<string> GetFilesRecursive(string path, string pattern, int maxDepth, int currentDepth = 0)
        {
            if (currentDepth > maxDepth) yield break;

            foreach (var file in PathValidation.SafeGetFiles(path, pattern, System.IO.SearchOption.TopDirectoryOnly))
                yield return file;

            foreach (var dir in PathValidation.SafeGetDirectories(path))
            {
                var name = Path.GetFileName(dir);
                // Skip common non-code directories
                if (name == "node_modules" || name == "bin" || name == "obj" ||
                    name == "packages" || (name.StartsWith(".") && name != ".context"))
                    continue;

                foreach (var file in GetFilesRecursive(dir, pattern, maxDepth, currentDepth + 1))
                    yield return file;
            }
        }

        /// <summary>
        /// With no workspace manager, paths resolve against the process's current directory;
        /// otherwise the scoped workspace is required.
        /// </summary>
        private string ResolvePath(string path)
        {
            // Without a workspace manager the path is resolved against the current directory.
            if (_workspaceManager == null) return Path.GetFullPath(path);

            if (_scopedWorkspace == null)
            {
                throw new InvalidOperationException(
                    "GrepTool requires a scoped workspace (SP-047 FT-2305). " +
                    "Construct via the mind's SpawnTrain or pass scopedWorkspace explicitly.");
            }

            return _workspaceManager.ResolvePath(_scopedWorkspace, path);
        }

        /// <summary>
        /// Decides by file extension only, lowercased so ".PNG" matches ".png"; file contents are
        /// never inspected. The set is rebuilt on every call.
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
    /// Arguments as the caller supplies them; ExecuteAsync clamps the numeric ones, so out-of-range
    /// values are accepted here.
    /// </summary>
    public sealed class GrepParams
    {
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

        [Description("Maximum matches to return (default: 50)")]
        public int? MaxMatches { get; set; }
    }

    /// <summary>
    /// One matching line, trimmed, with its optional trimmed context; the context arrays stay null
    /// when no context was requested.
    /// </summary>
    public sealed class GrepMatch
    {
        public string FilePath { get; set; } = "";
        public int LineNumber { get; set; }
        public string Line { get; set; } = "";
        public string[]? ContextBefore { get; set; }
        public string[]? ContextAfter { get; set; }
    }
}
