using System;
using System.IO;
using System.Text;
using IF.Assistant.Abstractions.Personality;

namespace IF.Assistant.Integration.ThirdParty;

/// <summary>
/// Walks the configured vendor-instruction files under a workspace, returns the first (by configured
/// priority order) that exists. Bytes-capped to <see cref="ThirdPartyInstructionOptions.MaxBytes"/>
/// (configurable). Workspaces without any of the listed files get back null.
/// </summary>
public sealed class VendorInstructionSource : IVendorInstructionSource
{
    private readonly ThirdPartyInstructionOptions _options;

    public VendorInstructionSource(ThirdPartyInstructionOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public VendorImportResult? TryImport(string workspacePath)
    {
        if (string.IsNullOrEmpty(workspacePath)) return null;

        foreach (var relative in _options.AllowedFiles)
        {
            if (string.IsNullOrEmpty(relative)) continue;

            var normalized = relative.Replace('/', Path.DirectorySeparatorChar)
                                     .Replace('\\', Path.DirectorySeparatorChar);
            var combined = Path.Combine(workspacePath, normalized);

            if (!File.Exists(combined)) continue;

            string content;
            try
            {
                // An unreadable file is skipped like a missing one, letting the next
                // lower-priority path win.
                content = File.ReadAllText(combined);
            }
            catch
            {
                continue;
            }

            var truncated = ApplyCap(content, _options.MaxBytes);
            // A file that is empty or only whitespace does not win; the search moves on to the
            // next path.
            if (string.IsNullOrWhiteSpace(truncated)) continue;

            return new VendorImportResult
            {
                Content = truncated,
                SourceFile = relative.Replace('\\', '/'),
            };
        }

        return null;
    }

    /// <summary>
    /// Cap on UTF-8 byte length, walking the source text codepoint-by-codepoint so a multi-byte
    /// scalar value spanning past the cap is dropped whole rather than chopped. Surrogate pairs
    /// are treated as one codepoint.
    /// </summary>
    internal static string ApplyCap(string content, int maxBytes)
    {
        // Text already within the cap is returned trimmed, with no truncation marker.
        if (Encoding.UTF8.GetByteCount(content) <= maxBytes) return content.TrimEnd();

        var sb = new StringBuilder();
        var bytes = 0;
        for (var i = 0; i < content.Length; i++)
        {
            var ch = content[i];
            // A high surrogate counts as a pair only when a low surrogate follows; a lone one is
            // measured as a single char.
            var isHighSurrogate = char.IsHighSurrogate(ch) && i + 1 < content.Length && char.IsLowSurrogate(content[i + 1]);
            var codepointLength = isHighSurrogate
                ? Encoding.UTF8.GetByteCount(new[] { ch, content[i + 1] })
                : Encoding.UTF8.GetByteCount(new[] { ch });
            // Stops at the first codepoint that would overflow, so a pair is never split. Example:
            // cap 5, text "abc€d" keeps "abc" (3 bytes) because the euro sign needs 3 more.
            if (bytes + codepointLength > maxBytes) break;
            bytes += codepointLength;
            sb.Append(ch);
            if (isHighSurrogate) { sb.Append(content[i + 1]); i++; }
        }
        // The marker is appended after trimming and is not counted against the cap, so the result
        // can exceed maxBytes.
        return sb.ToString().TrimEnd() + "\n\n<!-- vendor instructions truncated -->";
    }
}
