using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using IF.Assistant.Core.Security;
using Microsoft.Extensions.Logging;

namespace IF.Assistant.Core.Localization;

/// <summary>
/// Follows the markdown references out of a workspace's localization entry doc and inlines them,
/// per SP-066 (constitution Article 13 §13.6 — Workspace Localization &amp; the Agent-Doc Chain).
/// A workspace's <c>CLAUDE.md</c>/<c>AGENTS.md</c> names files under <c>context/</c>; opening the
/// workspace follows that chain so the agent operates under the workspace's persona without the
/// user sketching the context document by hand.
/// </summary>
/// <remarks>
/// <para>Layer A: <em>pure and offline</em> — no <c>LocalAgent</c>, no network, no consent prompt.
/// It reads files the workspace directory already contains. The consent gate for running the
/// text under instruction authority lives in <see cref="WorkspaceLocalizationResolver"/>.</para>
/// </remarks>
public static class LocalizationTraversal
{
    /// <summary>
    /// Reference extraction. Markdown links <c>[text](target)</c> and inline-code
    /// <c>`path.md`</c> are both ordinary file references in a context folder. Only text
    /// targets are followed (<see cref="TextExtensions"/>), so word-shaped backtick spans
    /// these sweeps catch (<c>`PRIVATE`</c>, <c>`active`</c>) resolve to nothing and are dropped.
    /// </summary>
    private static readonly Regex LinkTarget =
        new(@"\]\(\s*([^)\s]+)", RegexOptions.Compiled);

    /// <summary>
    /// Backtick spans only count when they end in a text extension, so word-shaped inline code such
    /// as a status label is never collected as a target. The lazy match stops at the first closing
    /// backtick on the same line.
    /// </summary>
    private static readonly Regex BacktickPath = new(
        @"`([^`\r\n]+?\.(?:md|markdown|txt))`",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// The extension check is case-insensitive, so README.MD and notes.Txt are followed the same as
    /// their lower-case spellings.
    /// </summary>
    private static readonly HashSet<string> TextExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".md", ".markdown", ".txt",
    };

    /// <summary>
    /// Resolves the inline-everything set for a document. <paramref name="entryPath"/> /
    /// <paramref name="entryBytes"/> are the document itself; <paramref name="workspaceRoot"/> is
    /// the containment boundary — no path outside it is ever followed (Article 6 §6.3).
    /// </summary>
    public static TraversalResult Resolve(
        string entryPath,
        byte[] entryBytes,
        string workspaceRoot,
        TraversalOptions options = null!,
        ILogger logger = null!)
    {
        options ??= new TraversalOptions();
        var budget = Stopwatch.StartNew();

        // If the workspace root cannot be resolved, there is no containment boundary to check
        // against. The result is then the entry doc alone, with zero followed files and not marked
        // truncated.
        string root = CanonicalPath.ResolveRealPath(workspaceRoot);
        if (root is null)
        {
            return BuildResult(new List<(string, byte[])> { (DisplayPath(workspaceRoot, entryPath), entryBytes) }, 0, false);
        }

        // The entry's real path goes into the visited set up front, so a followed file that links
        // back to the entry is dropped as a cycle instead of being inlined a second time.
        string entryReal = CanonicalPath.ResolveRealPath(entryPath) ?? entryPath;
        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { entryReal };
        var ordered = new List<(string Path, byte[] Bytes)> { (DisplayPath(root, entryReal), entryBytes) };

        int totalBytes = entryBytes.Length;
        bool truncated = false;

        // Breadth-first order means files named directly by the entry are inlined before anything
        // they reference. This order feeds both the content hash and the inlined block, so
        // changing it changes every hash and invalidates all cached grants.
        var queue = new Queue<(string Path, byte[] Bytes, int Depth)>();
        queue.Enqueue((entryReal, entryBytes, 0));

        while (queue.Count > 0)
        {
            // The time budget is checked only between documents. One document with many targets
            // can run past the budget before the next check.
            if (budget.Elapsed > options.WorkTimeBudget)
            {
                truncated = true;
                logger?.LogWarning(
                    "SP-066 traversal exceeded the {Budget}s work-time budget; truncating",
                    options.WorkTimeBudget.TotalSeconds);
                break;
            }

            var (current, bytes, depth) = queue.Dequeue();
            // With MaxDepth 1, the entry (depth 0) is scanned and its targets are read, but those
            // files are queued at depth 1 and never scanned themselves.
            if (depth >= options.MaxDepth)
            {
                continue;
            }

            string dir = Path.GetDirectoryName(current) ?? current;
            foreach (string target in ExtractRelativeTargets(bytes))
            {
                // ordered[0] is the entry, so with MaxFiles 3 the loop stops once ordered holds
                // four items.
                if (ordered.Count - 1 >= options.MaxFiles) // -1: the entry itself doesn't count
                {
                    truncated = true;
                    break;
                }

                string candidate;
                try
                {
                    // Targets are resolved against the directory of the document that names them,
                    // not against the workspace root.
                    candidate = Path.GetFullPath(Path.Combine(dir, target));
                }
                catch
                {
                    continue; // malformed reference — not an exploit, just not followable
                }

                // Extension filter BEFORE resolving the target: resolution fails on a target
                // that doesn't exist, and a doc naming an image or a missing file must not
                // block the entry's other followable targets. `ResolveRealPath` still runs on
                // the candidate — a symlink passing the filter must not escape the workspace.
                if (!TextExtensions.Contains(Path.GetExtension(candidate)))
                {
                    continue;
                }

                // Containment is checked against the raw workspaceRoot here, while display paths
                // and the final result use the resolved root.
                if (!CanonicalPath.IsContainedWithin(candidate, workspaceRoot))
                {
                    continue;
                }

                // Resolving after the containment check means a target that is a link is followed
                // to its real location. The real path is also the cycle key, so two spellings of
                // one file are read only once.
                string real = CanonicalPath.ResolveRealPath(candidate);
                if (real is null || !CanonicalPath.IsContainedWithin(real, root) || !visited.Add(real))
                {
                    continue; // doesn't exist, resolves outside the root, or already in the set (cycle guard)
                }

                byte[] targetBytes;
                try
                {
                    // Size is taken from file metadata before reading. A file that grows between
                    // the size check and the read can push totalBytes past MaxTotalBytes.
                    var size = new FileInfo(real).Length;
                    if (size > options.MaxFileBytes)
                    {
                        truncated = true;
                        continue;
                    }

                    // For example, with MaxTotalBytes 100,000 and 95,000 already read, a
                    // 10,000-byte file is skipped, but a 4,000-byte file later in the same
                    // document still fits.
                    if (totalBytes + size > options.MaxTotalBytes)
                    {
                        // Not a hard break — a smaller referenced file later in the doc can
                        // still fit under the budget.
                        truncated = true;
                        continue;
                    }

                    targetBytes = File.ReadAllBytes(real);
                }
                catch
                {
                    continue; // unreadable — skip, don't fail the whole resolution
                }

                totalBytes += targetBytes.Length;
                ordered.Add((DisplayPath(root, real), targetBytes));
                queue.Enqueue((real, targetBytes, depth + 1));
            }

            // The inner break only leaves the current document's loop. This check also stops the
            // outer loop so no further queued documents are scanned.
            if (truncated && ordered.Count - 1 >= options.MaxFiles)
            {
                break; // per-file byte overflows use `continue`, so reaching here is the count cap
            }
        }

        return BuildResult(ordered, ordered.Count - 1, truncated);
    }

    /// <summary>
    /// Every relative, non-URL reference target in the document. Absolute paths are excluded
    /// here rather than left to the containment check alone — a context doc has no business
    /// naming one, and refusing them early keeps the trust line legible.
    /// </summary>
    private static IEnumerable<string> ExtractRelativeTargets(byte[] content)
    {
        // Encoding.UTF8.GetString substitutes replacement characters for invalid bytes rather than
        // throwing, so this catch does not fire on ordinary malformed text.
        string text;
        try
        {
            // Workspace docs are UTF-8. A reference buried in a non-UTF-8 doc is simply not
            // followed — the traversal degrades to fewer files, never to a wrong file.
            text = Encoding.UTF8.GetString(content);
        }
        catch
        {
            yield break;
        }

        // Duplicates are dropped per document using exact (case-sensitive) text. Case variants and
        // names repeated across documents are left to the visited set.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (string target in EnumerateRawTargets(text))
        {
            // This excludes empty targets, in-page anchors, anything containing a URL scheme,
            // mailto links and rooted paths.
            if (string.IsNullOrEmpty(target) ||
                target[0] == '#' ||
                target.IndexOf("://", StringComparison.Ordinal) >= 0 ||
                target.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ||
                Path.IsPathRooted(target) ||
                !seen.Add(target))
            {
                continue;
            }

            yield return target;
        }
    }

    /// <summary>
    /// All markdown link targets are returned before all backtick targets. Follow order within a
    /// document therefore depends on reference kind first, and position in the text second.
    /// </summary>
    private static IEnumerable<string> EnumerateRawTargets(string text)
    {
        foreach (Match m in LinkTarget.Matches(text))
        {
            yield return m.Groups[1].Value;
        }

        foreach (Match m in BacktickPath.Matches(text))
        {
            yield return m.Groups[1].Value;
        }
    }

    /// <summary>
    /// SHA-256 content hash: the consent cache's invalidation key, and a stable provenance
    /// identity (Article 3 §3.3 #5). Any byte change to the entry doc or ANY followed file
    /// changes it, which forces re-consent (Article 13 §13.6.2 #4).
    /// </summary>
    private static string ComputeContentHash(List<(string Path, byte[] Bytes)> ordered)
    {
        using var hasher = SHA256.Create();
        using var material = new MemoryStream();

        foreach (var (path, bytes) in ordered)
        {
            // Each record is path, a zero byte, the 4-byte length, then the content. The length
            // prefix keeps the content boundary unambiguous even when a file contains zero bytes.
            var pathBytes = Encoding.UTF8.GetBytes(path);
            material.Write(pathBytes, 0, pathBytes.Length);
            material.WriteByte(0); // separator: "ab"+"c" must hash differently from "a"+"bc"
            // BitConverter uses machine byte order, so the hash is only stable across machines
            // with the same endianness.
            var len = BitConverter.GetBytes(bytes.Length);
            material.Write(len, 0, len.Length);
            material.Write(bytes, 0, bytes.Length);
        }

        material.Position = 0;
        var digest = hasher.ComputeHash(material);

        var sb = new StringBuilder(digest.Length * 2);
        foreach (byte b in digest)
        {
            sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Assembles the single trusted-reference block: the entry's own bytes first, then each
    /// followed file under a <c>&lt;!-- followed: … --&gt;</c> marker so the model can tell
    /// which document a rule came from.
    /// </summary>
    private static string AssembleInlined(List<(string Path, byte[] Bytes)> ordered)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < ordered.Count; i++)
        {
            var (path, bytes) = ordered[i];
            if (i > 0)
            {
                sb.AppendLine();
                sb.AppendLine("<!-- followed: " + path + " -->");
            }

            // Trailing whitespace is trimmed from every file before joining. Whitespace-only edits
            // at the end of a file change the hash but not the inlined text.
            sb.Append(Encoding.UTF8.GetString(bytes).TrimEnd());
            sb.AppendLine();
        }

        return sb.ToString().TrimEnd();
    }

    private static TraversalResult BuildResult(
        List<(string Path, byte[] Bytes)> ordered, int followedCount, bool truncated)
    {
        var followed = new List<FollowedFile>(followedCount);
        for (int i = 1; i < ordered.Count; i++) // [0] is the entry doc
        {
            followed.Add(new FollowedFile
            {
                RelativePath = ordered[i].Path,
                ByteLength = ordered[i].Bytes.Length,
            });
        }

        return new TraversalResult
        {
            FollowedFiles = followed,
            ContentHash = ComputeContentHash(ordered),
            InlinedContent = AssembleInlined(ordered),
            Truncated = truncated,
        };
    }

    /// <summary>
    /// The path the model and the consent prompt see — relative to the given root, with
    /// forward slashes. Separators left after the root prefix are trimmed so a followed file
    /// never displays as a rooted path; a path outside the root falls back to its file name.
    /// </summary>
    private static string DisplayPath(string root, string full)
    {
        // StartsWith is a plain prefix test, so a sibling folder whose name extends the root's
        // name also passes. The separator trim then removes the leading slash.
        if (!string.IsNullOrEmpty(root) &&
            full.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
            full.Length > root.Length)
        {
            return full.Substring(root.Length)
                .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .Replace('\\', '/');
        }

        return Path.GetFileName(full);
    }
}
