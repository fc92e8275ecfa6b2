/*
 * Replaces every occurrence of the workspace root path in tool output with the literal token
 * {root}, ignoring case when the root starts with a drive letter. With redaction off, no content
 * or no workspace path, the content is returned unchanged, with null becoming empty.
 */
using System.Text;
using IF.Assistant.Abstractions.FileSystem;

namespace IF.Assistant.Core.Context;

/// <summary>
/// Replaces occurrences of the workspace host path in tool output with a
/// <c>{root}</c> token before it reaches the LLM.
/// </summary>
public static class ToolOutputRedactor
{
    public static string Redact(string? content, UnifiedWorkspace? workspace, bool redactPaths)
    {
        if (!redactPaths || string.IsNullOrEmpty(content) || workspace == null || string.IsNullOrEmpty(workspace.Path))
            return content ?? string.Empty;

        var root = workspace.Path!;

        // Drive-letter paths are matched case-insensitively.
        var comparison = root.Length >= 2 && root[1] == ':'
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

        return ReplaceAll(content!, root, "{root}", comparison);
    }

    private static string ReplaceAll(string haystack, string needle, string replacement, StringComparison comparison)
    {
        if (haystack.Length < needle.Length)
            return haystack;

        // With no match, the original string is returned untouched and no builder is allocated.
        var index = haystack.IndexOf(needle, comparison);
        if (index < 0)
            return haystack;

        var sb = new StringBuilder(haystack.Length);
        var position = 0;
        while (index >= 0)
        {
            if (index > position)
                sb.Append(haystack, position, index - position);
            sb.Append(replacement);
            // The search resumes after the replaced text, so matches never overlap. For example,
            // root C:\w in "C:\w\a C:\w\b" gives "{root}\a {root}\b".
            position = index + needle.Length;
            index = haystack.IndexOf(needle, position, comparison);
        }

        if (position < haystack.Length)
            sb.Append(haystack, position, haystack.Length - position);

        return sb.ToString();
    }
}
