using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IF.AI.Assistant.Core.Workspace
{
    /// <summary>
    /// Loads the workspace context for the Train system prompt.
    /// Replaces the inline merge with a manifest-based
    /// design: list every file under <c>.context/</c> that the agent
    /// should fetch on demand via the file-read tool, rather than
    /// merging and truncating all of them into every prompt.
    /// </summary>
    /// <summary>
    /// Discovers and loads context files from the workspace's .context/ folder.
    /// </summary>
    public static class ContextFolderLoader
    {
        /// <summary>
        /// Text file extensions to load from .context/ folder.
        /// </summary>
        public static readonly IReadOnlyCollection<string> TextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".md", ".txt", ".json", ".yaml", ".yml", ".toml", ".ini", ".cfg"
        };

        /// <summary>
        /// The cast holds only because TextExtensions is built as a HashSet above; changing its
        /// concrete type makes this throw at type initialization.
        /// </summary>
        private static readonly HashSet<string> TextExtensionsLookup = (HashSet<string>)TextExtensions;

        /// <summary>
        /// Manifest-generating loader. Walks <c>{workspace}/.context/</c>
        /// recursively and returns a small markdown manifest listing every
        /// text file (.md/.txt/.json/.yaml/.yml/.toml/.ini/.cfg) discovered.
        /// Skips archive/ and tmp/ subdirs, plus any dot-named subdirs.
        /// Returns null when no files are catalogued (matching the
        /// .md-first-but-no-match -> skip behaviour).
        /// </summary>
        public static string Load(string workspacePath, out int filesCount)
        {
            // Load is a thin alias; filesCount is the number of rows actually written to the
            // manifest, which can be fewer than the files found once the size cap is hit.
            return LoadManifest(workspacePath, out filesCount);
        }

        /// <summary>
        /// Load the localization document for a workspace using the enriched
        /// fallback chain: root AGENTS.md, then .context/AGENTS.md.
        /// Unlike Load, this returns the document content directly (not a
        /// manifest table). The content is truncated to an 8 KB UTF-8
        /// byte cap if exceeded, with a visual indicator.
        /// Returns null when no AGENTS.md exists in any canonical location.
        /// </summary>
        public static string LoadLocalizationDocument(string workspacePath, out string sourcePath)
        {
            sourcePath = null;
            // Candidates are tried in order, so a root AGENTS.md wins over .context/AGENTS.md when
            // both exist.
            foreach (var candidate in LocalizationCandidates)
            {
                var fullPath = Path.Combine(workspacePath, candidate);
                if (File.Exists(fullPath))
                {
                    string content;
                    try
                    {
                        content = File.ReadAllText(fullPath);
                    }
                    catch
                    {
                        // An unreadable candidate falls through to the next one rather than
                        // failing the load.
                        continue;
                    }
                    // The reported source path uses forward slashes on every platform.
                    sourcePath = candidate.Replace('\\', '/');
                    // The 8192-byte cap is counted in UTF-8 bytes, not characters.
                    return ApplyLocalizationCap(content, 8192);
                }
            }
            return null;
        }

        /// <summary>
        /// Resolve the localization entry for the persisted context view.
        /// Walks the same candidate order as
        /// <see cref="LoadLocalizationDocument"/> (root AGENTS.md, then
        /// .context/AGENTS.md) but returns the raw file bytes instead of
        /// capped text.
        ///
        /// Returns true and populates <paramref name="entryFullPath"/> and
        /// <paramref name="entryBytes"/> when a canonical location holds the
        /// file. Returns false when no candidate exists (the UI then renders
        /// "no entry in this repo" instead of throwing).
        /// </summary>
        public static bool TryDiscoverLocalizationEntry(
            string workspacePath,
            out string entryFullPath,
            out byte[] entryBytes)
        {
            // Out values are set to empty rather than null so callers never see null even on the
            // false path.
            entryFullPath = string.Empty;
            entryBytes = Array.Empty<byte>();

            if (string.IsNullOrEmpty(workspacePath))
            {
                return false;
            }

            // Walk candidates in the same order LoadLocalizationDocument does.
            foreach (var candidate in LocalizationCandidates)
            {
                var fullPath = Path.Combine(workspacePath, candidate);

                if (File.Exists(fullPath))
                {
                    byte[] bytes;
                    try
                    {
                        // Raw bytes are returned untouched, so no cap or trimming applies here,
                        // unlike LoadLocalizationDocument.
                        bytes = File.ReadAllBytes(fullPath);
                    }
                    catch
                    {
                        continue;
                    }

                    // Hand the resolved, canonical full path
                    // across the provider→UI trust boundary (the persisted file view +
                    // its copy-path action), matching AgentMemoryLoader.TryResolve.
                    // Canonicalize symlinks/junctions + platform case so a symlinked
                    // context entry resolves to its real on-disk location.
                    entryFullPath = Security.CanonicalPath.ResolveRealPath(fullPath) ?? fullPath;
                    // The path falls back to the uncanonicalized combine result when
                    // ResolveRealPath yields null.
                    entryBytes = bytes;
                    return true;
                }
            }

            return false;
        }

        private static string ApplyLocalizationCap(string content, int maxBytes)
        {
            // Count bytes and truncate at a safe boundary
            var byteCount = Encoding.UTF8.GetByteCount(content);
            if (byteCount <= maxBytes)
            {
                // Content under the cap is only trimmed at the end and gets no truncation marker.
                return content.TrimEnd();
            }

            // Truncate to fit within maxBytes, ensuring we don't cut a
            // multi-byte character in the middle.  Incrementally append
            // chars and track byte count; stop once adding the next char
            // would exceed maxBytes.
            var sb = new StringBuilder();
            var currentBytes = 0;
            for (var i = 0; i < content.Length; i++)
            {
                var ch = content[i];
                // A surrogate pair is measured as one unit (4 UTF-8 bytes), so the cut never
                // separates its halves; a lone surrogate is measured alone.
                bool isHighSurrogate = char.IsHighSurrogate(ch) &&
                    i + 1 < content.Length && char.IsLowSurrogate(content[i + 1]);
                var charSize = isHighSurrogate ? new[] { ch, content[i + 1] } : new[] { ch };
                var charByteCount = Encoding.UTF8.GetByteCount(charSize);

                // Stops at the first unit that would overflow; e.g. with 8190 bytes used, a 3-byte
                // character is dropped and everything after it too.
                if (currentBytes + charByteCount > maxBytes) break;

                currentBytes += charByteCount;
                sb.Append(ch);
                if (isHighSurrogate)
                {
                    sb.Append(content[i + 1]);
                    i += 1; // skip the low surrogate on the next iteration
                }
            }

            // The marker is appended after the cap, so the returned text can exceed 8192 bytes.
            return sb.ToString().TrimEnd() + "\n\n<!-- AGENT.md truncated at 8 KB -->";
        }

        /// <summary>
        /// Manifest-emitting loader. Walks <c>{workspace}/.context/</c>
        /// recursively and emits a small markdown manifest listing every
        /// text file (.md/.txt/.json/.yaml/.yml/.toml/.ini/.cfg)
        /// discovered, with relative path + human-readable size. Skips
        /// archive/ and tmp/ subdirs, plus any dot-named subdirs.
        ///
        /// Returns null when no files are catalogued (matching the
        /// .md-first-but-no-match -> skip behaviour).
        /// </summary>
        public static string LoadManifest(string workspacePath, out int filesCatalogedCount)
        {
            filesCatalogedCount = 0;
            // The manifest lists paths relative to the workspace root, so each row starts with
            // .context/.
            var contextPath = Path.Combine(workspacePath, ".context");
            if (!Directory.Exists(contextPath))
            {
                return null;
            }

            var foundFiles = new List<(string relativePath, long sizeBytes)>();
            try
            {
                foreach (var file in Directory.EnumerateFiles(contextPath, "*", SearchOption.AllDirectories))
                {
                    var ext = Path.GetExtension(file);
                    // Extension matching is case-insensitive because the set uses
                    // OrdinalIgnoreCase.
                    if (!TextExtensionsLookup.Contains(ext)) continue;
                    // Filtering happens per file after enumeration, so skipped subtrees are still
                    // walked.
                    if (IsUnderSkippedSubdirectory(workspacePath, file)) continue;

                    long size;
                    // A file that vanishes or cannot be stat'ed between enumeration and this call
                    // is left out.
                    try { size = new FileInfo(file).Length; }
                    catch { continue; }

                    // Normalize to forward-slash so the
                    // BuildSystemPrompt-forged "Read <this path>" cue is platform-
                    // consistent (a Windows backslash splits downstream cue
                    // recognition vs the ForgeDispatchRecord backslash->slash copy).
                    var relative = PathPolyfills.GetRelativePath(workspacePath, file).Replace('\\', '/');
                    foundFiles.Add((relative, size));
                }
            }
            catch
            {
                // best-effort cataloguing
            }

            // Ordinal sort keeps row order stable across machines and cultures.
            foundFiles.Sort((a, b) => string.CompareOrdinal(a.relativePath, b.relativePath));

            var sb = new StringBuilder();
            sb.AppendLine("## Workspace Knowledge Base (`.context/`)");
            sb.AppendLine($"last-scanned: {DateTime.UtcNow:yyyy-MM-dd}");
            sb.AppendLine();
            sb.AppendLine("The following files exist. Use the `Read` tool to fetch any you need.");
            sb.AppendLine();
            sb.AppendLine("| Path | Size |");
            sb.AppendLine("| --- | --- |");

            foreach (var (relativePath, sizeBytes) in foundFiles)
            {
                var sizeLabel = FormatSizeLabel(sizeBytes);
                var row = $"| {relativePath} | {sizeLabel} |{Environment.NewLine}";
                // 2048 is a character cap on the whole manifest text including the header; rows
                // past it are dropped silently, and the footer is appended afterwards so the
                // result can run past 2048.
                if (sb.Length + row.Length > 2048)
                {
                    // Hard cap reached: stop.
                    break;
                }
                sb.Append(row);
                // Only rows actually written are counted, so a non-zero count means at least one
                // row fits.
                filesCatalogedCount++;
            }

            sb.AppendLine();
            sb.AppendLine("Use the `Read` tool to fetch any of the files listed above when you need their contents. Use `Glob`/`Grep` for files not listed.");

            // An empty listing returns null instead of a header-only table.
            return filesCatalogedCount == 0 ? null : sb.ToString();
        }

        /// <summary>True when any path segment (excluding the workspace root and .context itself)
        /// is a skipped directory. Used to filter out non-context files.</summary>
        private static bool IsUnderSkippedSubdirectory(string workspacePath, string filePath)
        {
            // Use forward slashes for simple comparison (normalize to platform separator at use time)
            var relative = PathPolyfills.GetRelativePath(workspacePath, filePath).Replace('\\', '/');
            // Segments include the file name itself, so a file literally named archive or tmp is
            // skipped too.
            var segments = relative.Split(new[] { '/' });
            foreach (var segment in segments)
            {
                // The first few segments might include ".context" (skip that) — but if a
                // sub-segment under .context is "archive" or "tmp", skip.
                if (string.Equals(segment, "archive", StringComparison.OrdinalIgnoreCase)) return true;
                if (string.Equals(segment, "tmp", StringComparison.OrdinalIgnoreCase)) return true;
                // .context is exempted before the dot-name rule, which would otherwise reject
                // every file.
                if (segment == ".context") continue;
                if (ShouldSkipDirectory(segment)) return true;
            }
            return false;
        }

        private static string FormatSizeLabel(long sizeBytes)
        {
            if (sizeBytes < 1024) return $"{sizeBytes} B";
            // Rounds to the nearest unit: 1536 bytes gives (1536 + 512) / 1024 = 2 KB.
            if (sizeBytes < 1024L * 1024) return $"{(sizeBytes + 512) / 1024} KB";
            // 1.5 MB (1572864 bytes) becomes (1572864 + 524288) / 1048576 = 2 MB.
            return $"{(sizeBytes + 512 * 1024) / (1024 * 1024)} MB";
        }

        /// <summary>
        /// Scan the workspace file system to generate a tree structure.
        /// Reads actual files and directories using Directory.GetFiles().
        /// </summary>
        public static string ScanWorkspaceStructure(string rootPath, int maxDepth = 0)
        {
            // Returns a placeholder string rather than null so it can be inserted into a prompt
            // directly.
            if (!Directory.Exists(rootPath))
            {
                return "(workspace not found)";
            }

            var sb = new StringBuilder();
            // The default maxDepth of 0 lists only the root's files; each extra level adds one
            // directory depth.
            ScanDirectory(sb, rootPath, rootPath, 0, maxDepth);
            return sb.ToString();
        }

        private static void ScanDirectory(StringBuilder sb, string rootPath, string currentPath, int depth, int maxDepth)
        {
            // Depth is checked on entry, so a directory beyond maxDepth prints neither its name
            // nor its files.
            if (depth > maxDepth) return;

            var indent = new string(' ', depth * 2);
            // The root itself is never printed as a line; dirName is only used when depth is above
            // 0.
            var dirName = depth == 0 ? "/" : Path.GetFileName(currentPath);

            try
            {
                // Get subdirectories
                var subDirs = Directory.GetDirectories(currentPath)
                    .Select(Path.GetFileName)
                    .Where(d => !ShouldSkipDirectory(d))
                    .OrderBy(d => d)
                    .ToList();

                // Get files
                var files = Directory.GetFiles(currentPath)
                    .Select(Path.GetFileName)
                    .Where(f => !f.StartsWith(".") || f == ".env" || f == ".gitignore")
                    .OrderBy(f => f)
                    .ToList();

                // Add directory
                if (depth > 0)
                {
                    sb.AppendLine($"{indent}{dirName}/");
                }

                // Add files in this directory
                foreach (var file in files)
                {
                    sb.AppendLine($"{indent}  {file}");
                }

                // Recurse into subdirectories
                foreach (var subDir in subDirs)
                {
                    var subDirPath = Path.Combine(currentPath, subDir);
                    ScanDirectory(sb, rootPath, subDirPath, depth + 1, maxDepth);
                }
            }
            catch
            {
                // Silently skip directories we can't read
            }
        }

        private static bool ShouldSkipDirectory(string dirName)
        {
            // Skip hidden directories, build outputs, etc.
            if (dirName.StartsWith(".") && dirName != ".context") return true;
            if (dirName == "node_modules" || dirName == "bin" || dirName == "obj" ||
                dirName == "packages" || dirName == "__pycache__" || dirName == ".git")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order here is the lookup priority shared by both localization methods.
        /// </summary>
        private static readonly string[] LocalizationCandidates = new[]
        {
            "AGENTS.md",
            Path.Combine(".context", "AGENTS.md")
        };
    }
}
