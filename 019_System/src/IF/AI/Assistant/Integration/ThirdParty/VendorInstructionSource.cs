using System;
using System.IO;
using System.Text;
using IF.AI.Assistant.Abstractions.Personality;

namespace IF.AI.Assistant.Integration.ThirdParty;

/// <summary>
/// Discover-only importer: scans the ALLOW-LISTED relative files inside the provided workspacePath
/// and returns their byte-capped content. Foreign files are only read, never modified.
/// Explicit activation only (never auto-fuses a huge source into memory).
/// </summary>
public sealed class VendorInstructionSource : IVendorInstructionSource
{
    private readonly ThirdPartyInstructionOptions _options;

    /// <summary>Creates the importer over the allow-list + byte cap.</summary>
    public VendorInstructionSource(ThirdPartyInstructionOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// First matching allow-listed file present under the workspace → capped result; null when there is no
    /// workspace or none present.
    /// </summary>
    public VendorImportResult? TryImport(string?workspacePath)
    {
        if (string.IsNullOrEmpty(workspacePath))
        {
            return null;                                                                                                                                 // no workspace-path ⇒ NOT "."
        }

        // Order of AllowedFiles decides precedence: the first present, non-empty file is returned
        // and later ones are never read.
        foreach (var rel in _options.AllowedFiles)
        {
            if (string.IsNullOrEmpty(rel))
            {
                continue;
            }

            // Both separator styles map to the platform one, so allow-list entries may be written
            // with either.
            var normalized = rel.Replace('/', Path.DirectorySeparatorChar)
                                .Replace('\\', Path.DirectorySeparatorChar);                                                                             // portable join: "a/b.md" → "a\b.md" on Windows

            var full = Path.Combine(workspacePath, normalized);

            if (!File.Exists(full))
            {
                continue;
            }

            string text;

            try
            {
                text = File.ReadAllText(full);
            }
            catch
            {
                continue;
                                                               // unreadable → next candidate (no throw)
            }

            var capped = ApplyCap(text, _options.MaxBytes);

            // A file that is empty or only whitespace after trimming counts as absent, so a later
            // allow-listed file can still win.
            if (string.IsNullOrWhiteSpace(capped))
            {
                continue;                                                                                                                                 // empty → next candidate
            }

            return new VendorImportResult
            {
                Content    = capped,
                SourceFile = rel.Replace('\\', '/'),
            };
        }

        return null;
    }

    /// <summary>
    /// Truncate safely at the byte cap, never mid-[char]; markdown trailing-whitespace trim (NEVER .TrimStart — it
    /// can kill inner indentation).
    /// </summary>
    internal static string ApplyCap(string content, int maxBytes)
    {
        var enc = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

        if (enc.GetByteCount(content) <= maxBytes)
        {
            return content.TrimEnd();                                                                                                                     // whole file under cap
        }

        var sb   = new StringBuilder();
        var used = 0;

        for (var i = 0; i < content.Length;)
        {
            var ch   = content[i];
            // A surrogate pair is measured and kept as one unit; a lone surrogate is measured
            // alone. Splitting a pair would leave an invalid half at the cut.
            var pair = char.IsHighSurrogate(ch) && i + 1 < content.Length && char.IsLowSurrogate(content[i + 1]);
            var need = pair
                       ? enc.GetByteCount(new[] {
                               ch, content[i + 1],
                           })
                       : enc.GetByteCount(new[] {
                               ch,
                           });

            // Stops at the first character that would overflow, so the kept prefix is at most
            // maxBytes bytes. With maxBytes 5 and text "abcdé", "abcd" uses 4 bytes, "é" needs 2,
            // and the result is "abcd".
            if (used + need > maxBytes)
            {
                break;
                   // cut WHOLE char at the boundary
            }

            used += need;

            sb.Append(ch);

            if (pair)
            {
                sb.Append(content[i + 1]);
                i += 2;
            }
            else
            {
                i += 1;
            }
        }

        // The truncation marker is appended after the cap, so truncated output can exceed maxBytes
        // by the marker's length.
        return sb.ToString()
                 .TrimEnd() + "\n\n<!-- vendor instructions truncated -->";
    }
}
