using System;
using System.Text;
using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.AI.Assistant.Core.Context;

/// <summary>
/// Redacts workspace root paths in tool output before it is stored in
/// conversation history (and, downstream, forwarded to model providers).
/// </summary>
/// <remarks>
/// <para>
/// Tools resolve every path against the active workspace, so their outputs —
/// search hits, shell transcripts, error messages — carry absolute paths that
/// embed the local username (<c>C:\Users\&lt;name&gt;\...</c>), the Windows
/// profile (<c>{home}</c>), and the folder layout (<c>{root}</c>). Replacing
/// the workspace root with <c>{root}</c> and the home directory with
/// <c>{home}</c> preserves the shape the agent is expected to read without
/// spreading identity or layout into third-party provider logs.
/// </para>
/// <para>
/// There are two call sites, deliberately sharing this one policy:
/// <list type="bullet">
/// <item><c>ToolExecutionMiddleware</c> (layer 3) — the canonical chokepoint
/// every tool result passes through before it is appended to history.</item>
/// <item><c>SlidingWindowMemoryStrategy.ToPrompt</c> — projection-time defense
/// in depth for any tool message already stored unredacted, and for message
/// injections that bypass the middleware (<c>AddInjectedMessage</c>).</item>
/// </list>
/// </para>
/// </remarks>
public static class ToolOutputRedactor
{
    /// <summary>
    /// Replaces the workspace root with <c>{root}</c> and the user home
    /// directory with <c>{home}</c>, if enabled.
    /// </summary>
    /// <param name="content">The tool output to redact; may be null or empty.</param>
    /// <param name="workspace">The active workspace; null disables redaction for that prefix.</param>
    /// <param name="redactPaths">
    /// The <c>Context.Preservation.RedactPathsInToolOutput</c> flag. Pass
    /// <c>options?.RedactPathsInToolOutput ?? true</c> when forming a redaction
    /// context from possibly-null options — the fail-safe default is ON.
    /// </param>
    /// <returns>The processed output, or the input unchanged.</returns>
    public static string Redact(string? content, UnifiedWorkspace? workspace, bool redactPaths)
    {
        return Redact(content, workspace, redactPaths, UserProfilePath);
    }

    /// <summary>
    /// Seam-accepting overload that allows tests to inject a deterministic home
    /// directory instead of relying on <see cref="Environment.GetFolderPath"/>
    /// returning a non-empty value on the CI host.
    /// </summary>
    public static string Redact(
        string? content,
        UnifiedWorkspace? workspace,
        bool redactPaths,
        string? homePath)
    {
        // Redaction needs a workspace root; without one, home-path redaction is skipped as well.
        // Null content comes back as an empty string, so the return value is never null.
        if (!redactPaths || string.IsNullOrEmpty(content) || workspace is null || string.IsNullOrEmpty(workspace.Path))
        {
            return content ?? string.Empty;
        }

        // Longest path first: GetUserPath(UserDir) legitimately resolves to a
        // subdirectory of the workspace root (the fixture's tests/agent/ case),
        // and {home} is typically a root ancestor — but either order would be
        // wrong for some input, so replace the deeper prefix outright.
        var redacted = ReplacePath(content, workspace.Path, "{root}");
        // Home replacement runs on the already-rooted text, so a workspace under home becomes
        // {root}, not {home}/... .
        return string.IsNullOrEmpty(homePath)
            ? redacted
            : ReplacePath(redacted, homePath!, "{home}");
    }

    // GetFolderPath can return empty (not throw) on Linux without $HOME;
    // PlatformNotSupportedException is possible on platforms lacking SpecialFolder
    // support — tolerate both.
    private static string UserProfilePath
    {
        get
        {
            try
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            catch (PlatformNotSupportedException)
            {
                return string.Empty;
            }
        }
    }

    // Case-insensitive: Windows paths re-used in tool queries (cd, Select-String
    // -Path, dir) appear in every casing / separator variant — as_posix() emits
    // forward slashes, and PowerShell copes with them. A case-SENSITIVE redactor
    // would let an upper-cased prefix into the transcript sent to cloud providers.
    private static string ReplacePath(string haystack, string path, string replacement)
    {
        // Trailing separators are removed so "C:\ws\" and "C:\ws" match the same text and the
        // boundary check sees the following character.
        path = path.TrimEnd('\\', '/');
        if (path.Length < 3)
        {
            // Never reached through Redact (its inputs are home / workspace
            // roots, always several characters); defensive for future direct
            // callers — a one-character prefix would corrupt prose.
            return haystack;
        }

        // The drive-colon test decides case-insensitive matching; POSIX paths are compared
        // exactly, since their file systems are usually case-sensitive.
        var isWindowsPath = path[1] == ':';
        var comparison = isWindowsPath ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        haystack = ReplaceAll(haystack, path, replacement, comparison);

        if (isWindowsPath)
        {
            // Forward-slash variant, plus the POSIX-drive form ("/c/...") that
            // MSYS-style shells print. These replacements MARK the root inside tool
            // payloads rather than erasing it, so {root} remnants stay visible to
            // the agent.
            var forward = path.Replace('\\', '/');
            haystack = ReplaceAll(haystack, forward, replacement, comparison);
            // Example: "C:\Users\me" also matches "C:/Users/me" and "/c/Users/me".
            haystack = ReplaceAll(haystack, "/" + char.ToLowerInvariant(path[0]) + forward.Substring(2), replacement, comparison);
        }

        return haystack;
    }

    // continuesAName: the next char would GLUE the match into a BIGGER name
    // (".../work" vs ".../workbench"), not into prose — i.e. the next char is
    // a letter/digit or forms an identifier with one (".", "_", "-" between
    // word characters, e.g. "work.backup" — a different name).
    // Whitespace, "/", "\" and quotes are value delimiters.
    private static bool ContinuesAName(char c) => char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == '-';

    // Boundary-aware replace-all. The bare IndexOf(needle, pos) rescan would, if
    // positioned on a lookalike prefix ("ws-evil" at "ws-evil-org/repo2"), skip
    // the next REAL root that overlaps it — not an infinite loop (the caller
    // advances past the replacement each iteration), a silent miss instead.
    // ContinuesAName closes that: the lookalike overlap is rejected, and a
    // second real occurrence inside it is found by the seam's IndexOf(c+1).
    private static string ReplaceAll(string haystack, string needle, string replacement, StringComparison comparison)
    {
        // Early returns avoid allocating a builder when there is nothing to replace.
        if (haystack.Length < needle.Length)
        {
            return haystack;
        }

        var index = haystack.IndexOf(needle, comparison);
        if (index < 0)
        {
            return haystack;
        }

        var sb = new StringBuilder(haystack.Length);
        var cursor = 0;
        while (index >= 0)
        {
            var after = index + needle.Length;
            // A match followed by a name character belongs to a longer name and is left as it is;
            // a match at the very end of the text always counts.
            if (after < haystack.Length && ContinuesAName(haystack[after]))
            {
                // A longer name, not a root: search past it and move on.
                index = haystack.IndexOf(needle, index + 1, comparison);
                continue;
            }

            if (index > cursor)
            {
                sb.Append(haystack, cursor, index - cursor);
            }

            sb.Append(replacement);
            // The cursor moves past the needle, so replaced text is never rescanned and "{root}"
            // cannot match again.
            cursor = after;
            index = haystack.IndexOf(needle, cursor, comparison);
        }

        if (cursor < haystack.Length)
        {
            sb.Append(haystack, cursor, haystack.Length - cursor);
        }

        return sb.ToString();
    }
}
