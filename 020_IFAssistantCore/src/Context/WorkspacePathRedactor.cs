using System.Text.RegularExpressions;

namespace IF.Assistant.Core.Context;

/// <summary>
/// Defends against host paths and injection markers leaking into the LLM-visible
/// workspace block. Replaces host-specific path prefixes with tokens and
/// strips common prompt-injection scaffolding.
/// </summary>
public static class WorkspacePathRedactor
{
    /// <summary>
    /// Headers are removed at the start or after whitespace, so a "#" inside a word is kept.
    /// </summary>
    private static readonly Regex MarkdownHeader = new(@"(?:^|(?<=\s))#+\s+", RegexOptions.Compiled);
    private static readonly Regex RoleToken = new(@"^\s*(SYSTEM|ASSISTANT|USER)\s*:\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private static readonly Regex WindowsUserProfile = new(@"^[A-Za-z]:[\\/]Users[\\/][^\\/]+", RegexOptions.Compiled);
    private static readonly Regex UnixUserProfile = new(@"^/(home|Users)/[^/]+", RegexOptions.Compiled);
    private static readonly Regex WindowsDrivePrefix = new(@"^[A-Za-z]:[\\/]", RegexOptions.Compiled);

    /// <summary>
    /// Produces a redacted path suitable for LLM-visible context:
    /// <c>C:\Users\&lt;user&gt;\Vault\path</c> → <c>{user}\Vault\path</c>;
    /// any other drive path → <c>{root}\</c> plus its last segment; Unix home → <c>~/path</c>.
    /// </summary>
    public static string Redact(string? path, int maxLength)
    {
        if (string.IsNullOrEmpty(path))
            return string.Empty;

        string redacted = path!;

        // Only the first matching rule applies: the user profile is checked before the bare drive
        // prefix, so profile paths keep their inner segments.
        if (WindowsUserProfile.IsMatch(redacted))
        {
            redacted = WindowsUserProfile.Replace(redacted, "{user}");
        }
        else if (UnixUserProfile.IsMatch(redacted))
        {
            redacted = UnixUserProfile.Replace(redacted, "~");
        }
        else if (WindowsDrivePrefix.IsMatch(redacted))
        {
            // For non-Windows-user-profile drive paths, preserve only the terminal
            // directory name as a salient cue and replace the rest with the drive token.
            // e.g. D:\Projects\Vault → {root}\Vault
            var stripped = WindowsDrivePrefix.Replace(redacted, "");
            // Both separators are checked because the drive pattern accepts either. Example:
            // D:/Work/Vault becomes {root}\Vault.
            var lastSep = Math.Max(stripped.LastIndexOf('\\'), stripped.LastIndexOf('/'));
            redacted = lastSep >= 0
                ? "{root}\\" + stripped[(lastSep + 1)..]
                : "{root}\\" + stripped;
        }

        // Redacted paths pass through the same sanitizer as names, so truncation and marker
        // stripping still apply.
        return SanitizeField(redacted, maxLength);
    }

    /// <summary>
    /// Sanitizes a free-form field (name, description, etc.) for safe LLM injection.
    /// Strips newlines, control characters, markdown headers, role tokens, and
    /// truncates with an ellipsis.
    /// </summary>
    public static string SanitizeField(string? value, int maxLength)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // Normalize line breaks, tabs, and CRLF sequences to single spaces.
        string safe = value!.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");

        // Strip markdown header tokens used to terminate/structure system prompts.
        safe = MarkdownHeader.Replace(safe, "");

        // Strip common fake-role markers (SYSTEM:, ASSISTANT:, USER:) at the start of the line.
        safe = RoleToken.Replace(safe, "");
        safe = RoleToken.Replace(safe, ""); // Second pass handles "SYSTEM: ASSISTANT: ..."

        // Drop backticks, which denote code spans/blocks in markdown dialects.
        safe = safe.Replace("`", "'");

        // Collapse any remaining multi-space runs.
        safe = Regex.Replace(safe, @"\s+", " ").Trim();

        // Example: with maxLength 512, a 600-character value keeps 498 characters plus the
        // 14-character suffix, 512 in all; a maxLength below 14 keeps nothing but the suffix.
        if (safe.Length > maxLength)
        {
            // Account for the "...[truncated]" suffix length so total output stays within maxLength.
            var keep = Math.Max(0, maxLength - "...[truncated]".Length);
            safe = safe[..keep] + "...[truncated]";
        }

        return safe;
    }
}
