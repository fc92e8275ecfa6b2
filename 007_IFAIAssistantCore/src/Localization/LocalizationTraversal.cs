using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using IF.AI.Assistant.Core.Security;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Localization
{
    /// <summary>
    /// Bounded, transitive referenced-file resolution.
    /// Starting from a workspace's entry file, extract the relative-file references it
    /// contains and inline them breadth-first, capped at a fixed depth, a fixed file count,
    /// a per-file byte cap, a total-byte budget and a work-time budget.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Deterministic for the same inputs, and it does NOT sanitize contents.
    /// </para>
    /// <para>
    /// <see cref="Resolve"/> takes the already-loaded <paramref name="entryPath"/> /
    /// <paramref name="entryBytes"/> as a snapshot (the entry is never re-opened) and bounds
    /// total work-time with <see cref="Stopwatch"/>. Every followed file must stay under the
    /// workspace root.
    /// </para>
    /// </remarks>
    public static class LocalizationTraversal
    {
        /// <summary>Space-free relative-link target: <c>](  target</c> → target.</summary>
        private static readonly Regex LinkTarget = new Regex(@"\]\(\s*([^)\s]+)", RegexOptions.Compiled);

        /// <summary>Space-free backtick-quoted path ending in .md/.markdown/.txt.</summary>
        private static readonly Regex BacktickPath = new Regex(
            @"`([^`\r\n]+?\.(?:md|markdown|txt))`", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>Text extensions the trusted-follow is willing to inline.</summary>
        private static readonly HashSet<string> TextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".md", ".markdown", ".txt"
        };

        /// <summary>
        /// Resolve <paramref name="entryPath"/> (whose already-loaded content is the caller's
        /// snapshot <paramref name="entryBytes"/>) transitively.
        /// </summary>
        /// <param name="entryPath">Absolute path to the file that is the source of <paramref name="entryBytes"/>.</param>
        /// <param name="entryBytes">Its content, captured once by the caller (never re-opened).</param>
        /// <param name="workspaceRoot">
        /// The workspace folder; every followed path must lie under it.
        /// </param>
        /// <param name="options">Caps; defaults to <see cref="TraversalOptions"/> defaults.</param>
        /// <param name="logger">Optional; receives the work-time budget warning.</param>
        public static TraversalResult Resolve(
            string entryPath,
            byte[] entryBytes,
            string workspaceRoot,
            TraversalOptions options = null,
            ILogger logger = null)
        {
            // A null options falls back to the default caps, so a caller can omit them without
            // disabling any bound.
            if (options == null)
                options = new TraversalOptions();

            // The work-time clock starts before any path resolution, so slow canonicalization also
            // counts against the budget.
            var budget = Stopwatch.StartNew();
            string workspaceRealRoot = CanonicalPath.ResolveRealPath(workspaceRoot);
            // If the workspace root has no real path, nothing is followed and the result holds
            // only the entry, with zero followed files and no truncation flag.
            if (workspaceRealRoot == null)
                return BuildResult(
                    new List<(string, byte[])> { (DisplayPath(workspaceRoot, entryPath), entryBytes) },
                    0, truncated: false);

            // Resolve the canonical entry path, falling back to the given path.
            string entryReal = CanonicalPath.ResolveRealPath(entryPath) ?? entryPath;

            // Entry first, byte-exact.
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { entryReal };
            // Index 0 is always the entry; BuildResult, the hash and the inlined text all rely on
            // that position, and "ordered.Count - 1" counts only followed files.
            var ordered = new List<(string RelativePath, byte[] Content)>
            {
                (DisplayPath(workspaceRealRoot, entryReal), entryBytes)
            };
            // The entry's size counts toward the total-byte budget, so a large entry leaves less
            // room for followed files.
            int totalBytes = entryBytes.Length;
            bool truncated = false;

            // A FIFO queue makes the traversal breadth-first, so nearer files are inlined first
            // and the discovery order, and therefore the hash, is deterministic.
            var queue = new Queue<(string FullPath, byte[] Content, int Depth)>();
            queue.Enqueue((entryReal, entryBytes, 0));

            while (queue.Count > 0)
            {
                // Cap total work-time, not just file count.
                if (budget.Elapsed > options.WorkTimeBudget)
                {
                    // Files already read are kept; the budget only stops further expansion, and
                    // the result is marked truncated.
                    truncated = true;
                    logger?.LogWarning(
                        "SP-066 traversal exceeded the {Budget}s work-time budget; truncating",
                        options.WorkTimeBudget.TotalSeconds);
                    break;
                }

                var (fullPath, content, depth) = queue.Dequeue();
                // A file at the depth cap is inlined but not scanned; with MaxDepth 2 the entry is
                // depth 0, its links are depth 1, and their links are depth 2, which are never
                // expanded.
                if (depth >= options.MaxDepth)
                    continue;

                // Relative targets are resolved against the directory of the file that contains
                // the link, not against the workspace root.
                string dir = Path.GetDirectoryName(fullPath) ?? fullPath;

                foreach (string target in ExtractRelativeTargets(content))
                {
                    // The file cap is checked before each target, so at most MaxFiles followed
                    // files are added beyond the entry.
                    if (ordered.Count - 1 >= options.MaxFiles)
                    {
                        truncated = true;
                        break;
                    }

                    string resolved;
                    try
                    {
                        // Path.GetFullPath collapses "..", so the containment checks below see the
                        // normalized location rather than the raw link text.
                        resolved = Path.GetFullPath(Path.Combine(dir, target));
                    }
                    catch
                    {
                        continue; // malformed target — skip silently
                    }

                    // Must stay inside the workspace; must be an allowed text extension.
                    if (!TextExtensions.Contains(Path.GetExtension(resolved)))
                        continue;
                    // The lexical check against the real root runs first, and the real-path check
                    // follows, so a link that escapes through "..", and one that escapes through a
                    // symlink, are both refused.
                    if (!CanonicalPath.IsContainedWithin(resolved, workspaceRealRoot))
                        continue; // outside the workspace — refused

                    string followedReal = CanonicalPath.ResolveRealPath(resolved);
                    if (followedReal == null)
                        continue; // unresolvable realpath
                    if (!CanonicalPath.IsContainedWithin(followedReal, workspaceRealRoot))
                        continue; // real target lies outside the workspace — refused
                    // Visited keys are real paths compared without case, so two spellings of the
                    // same file, or a cycle, are inlined only once.
                    if (!visited.Add(followedReal))
                        continue; // cycle / already inlined

                    // Check the file length BEFORE reading the bytes, so an
                    // oversized file is never materialized.
                    byte[] knownBytes;
                    try
                    {
                        // The length comes from the file metadata, so an over-cap file is skipped
                        // without ever being read into memory.
                        long length = new FileInfo(followedReal).Length;
                        if (length > options.MaxFileBytes)
                        {
                            truncated = true;
                            continue; // per-file cap — never partially injected
                        }
                        // With MaxTotalBytes 1000 and 900 bytes already used, a 200-byte file is
                        // skipped, but a later 50-byte file can still be added.
                        if (totalBytes + length > options.MaxTotalBytes)
                        {
                            truncated = true;
                            continue; // aggregate budget — skip over-budget files
                        }
                        // The bytes are read after the size check, so a file that grows in between
                        // is read in full; the total uses the actual length that was read.
                        knownBytes = File.ReadAllBytes(followedReal);
                    }
                    catch
                    {
                        // A file that vanishes or cannot be read is skipped without marking the
                        // result truncated.
                        continue; // vanished / unreadable between stat and read
                    }

                    totalBytes += knownBytes.Length;
                    ordered.Add((DisplayPath(workspaceRealRoot, followedReal), knownBytes));
                    queue.Enqueue((followedReal, knownBytes, depth + 1));
                }

                // The inner break only leaves the foreach; this stops the outer loop as well once
                // the file cap is reached.
                if (truncated && ordered.Count - 1 >= options.MaxFiles)
                    break;
            }

            return BuildResult(ordered, ordered.Count - 1, truncated);
        }

        private static TraversalResult BuildResult(
            List<(string RelativePath, byte[] Content)> ordered, int followedCount, bool truncated)
        {
            var followed = new List<FollowedFile>(followedCount);
            // The entry is excluded from FollowedFiles but still takes part in the hash and the
            // inlined text.
            for (int i = 1; i < ordered.Count; i++) // skip the entry
                followed.Add(new FollowedFile
                {
                    RelativePath = ordered[i].RelativePath,
                    ByteLength = ordered[i].Content.Length
                });

            return new TraversalResult
            {
                FollowedFiles = followed,
                ContentHash = ComputeContentHash(ordered),
                InlinedContent = AssembleInlined(ordered),
                Truncated = truncated
            };
        }

        /// <summary>Raw relative-file targets referenced from a markdown document (deduped, ordered).</summary>
        private static IEnumerable<string> ExtractRelativeTargets(byte[] content)
        {
            string text;
            // On .NET's default UTF8 encoding, invalid bytes become replacement characters rather
            // than throwing, so a binary file usually yields no targets instead of stopping.
            try { text = Encoding.UTF8.GetString(content); }
            catch { yield break; }

            var seen = new HashSet<string>(StringComparer.Ordinal);
            // All markdown-link targets are yielded before any backtick paths, and the first
            // spelling wins, so this order sets the discovery order and the hash.
            foreach (string raw in EnumerateRawTargets(text))
            {
                if (string.IsNullOrEmpty(raw)) continue;
                if (raw[0] == '#') continue;                       // in-document anchor
                // Anything carrying a scheme or a mailto prefix is dropped; only plain relative
                // paths reach the resolver.
                if (raw.IndexOf("://", StringComparison.Ordinal) >= 0) continue; // URL scheme
                if (raw.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) continue;
                // Rooted paths, including drive and UNC paths, are never followed, even if they
                // point inside the workspace.
                if (Path.IsPathRooted(raw)) continue;              // absolute / UNC
                if (!seen.Add(raw)) continue;
                yield return raw;
            }
        }

        private static IEnumerable<string> EnumerateRawTargets(string text)
        {
            foreach (Match m in LinkTarget.Matches(text))
                yield return m.Groups[1].Value;
            foreach (Match m in BacktickPath.Matches(text))
                yield return m.Groups[1].Value;
        }

        /// <summary>
        /// Deterministic SHA-256 over the inlined files in a FIXED order (entry first,
        /// then followed files in discovery order). Each file is framed as
        /// path + NUL + byte-length + bytes so re-ordering, path-swap or any content edit
        /// changes the hash.
        /// </summary>
        private static string ComputeContentHash(List<(string RelativePath, byte[] Content)> ordered)
        {
            using (var sha = SHA256.Create())
            using (var ms = new MemoryStream())
            {
                foreach (var (rel, content) in ordered)
                {
                    byte[] pathBytes = Encoding.UTF8.GetBytes(rel);
                    ms.Write(pathBytes, 0, pathBytes.Length);
                    // Without the terminator, path "ab" with content "c…" could frame the same
                    // bytes as path "a" with content "bc…".
                    ms.WriteByte(0x00); // NUL path terminator — swapped-filename boundary
                    // The length is written in machine byte order, 4 bytes for an int; the hash
                    // compares equal only between hosts with the same endianness.
                    byte[] lenBytes = BitConverter.GetBytes(content.Length);
                    ms.Write(lenBytes, 0, lenBytes.Length);
                    ms.Write(content, 0, content.Length);
                }
                ms.Position = 0;
                byte[] hash = sha.ComputeHash(ms);
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Entry first, each followed file preceded by a single labeled comment line.
        /// Trailing whitespace of each file and of the result is trimmed.
        /// </summary>
        private static string AssembleInlined(List<(string RelativePath, byte[] Content)> ordered)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < ordered.Count; i++)
            {
                var (rel, content) = ordered[i];
                if (i > 0)
                {
                    // Each followed file starts on a new line after a blank separator, followed by
                    // its label comment; the entry gets no label.
                    sb.AppendLine();
                    sb.AppendLine("<!-- followed: " + rel + " -->");
                }

                string text = Encoding.UTF8.GetString(content);
                sb.Append(text.TrimEnd());
                sb.AppendLine();
            }

            return sb.ToString().TrimEnd();
        }

        private static string DisplayPath(string root, string full)
        {
            if (!string.IsNullOrEmpty(root)
                && full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                && full.Length > root.Length)
            {
                // Example: root "C:\ws" and full "C:\ws\docs\a.md" gives "docs/a.md"; separators
                // are always forward slashes, so the hash input is the same on every platform.
                return full.Substring(root.Length)
                    .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    .Replace('\\', '/');
            }
            // A path outside the root, or one equal to it, shows only its file name, so two such
            // files can display the same name.
            return Path.GetFileName(full);
        }
    }
}
