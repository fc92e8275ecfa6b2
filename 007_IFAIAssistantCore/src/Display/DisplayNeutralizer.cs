/*
 * Turns arbitrary text into a string that is safe to show as plain glyphs, walking it one code
 * point at a time. Each code point is kept, replaced with U+FFFD, or dropped when it extends a
 * long run of combining marks. Two budgets stop the walk: glyphs emitted and code points scanned.
 * When either runs out before the input ends, " (truncated)" is appended.
 */
using System;
using System.Globalization;
using System.Text;

namespace IF.AI.Assistant.Core.Display
{
    /// <summary>
    /// Pure, dependency-free display-safety policy: turns arbitrary text into
    /// safe-to-render passive glyphs capped to a display length.
    /// </summary>
    /// <remarks>
    /// Variation selectors, line/paragraph separators, control, format,
    /// surrogate and private-use code points are replaced with U+FFFD;
    /// runs of combining marks are capped.
    /// </remarks>
    public static class DisplayNeutralizer
    {
        public const int DefaultMaxDisplayLength = 100;
        /// <summary>
        /// The scan budget is separate from the display budget because dropped marks emit nothing.
        /// Without it, a long run of marks would be walked to its end.
        /// </summary>
        public const int DefaultMaxScannedCodePoints = 400;

        // Max context-preserving combining marks emitted per base character
        // (e.g. Hindi/Malayalam matra+halant, Thai vowel+tone). A 3rd+
        // consecutive mark almost always indicates zalgo stacking.
        private const int CombiningMarkRunCap = 2;

        private const string TruncationMarker = " (truncated)";
        /// <summary>
        /// Neutralizes the value using the default display and scan limits.
        /// </summary>
        public static string Neutralize(string value)
        {
            return Neutralize(value, DefaultMaxDisplayLength, DefaultMaxScannedCodePoints, out _);
        }

        internal static string Neutralize(string value, int maxDisplayLength, int maxScannedCodePoints, out int scannedCodePoints)
        {
            // Sized for the usual case of one char per glyph plus the marker. Surrogate pairs take
            // two chars each, so the builder may still grow.
            var output = new StringBuilder(Math.Min(value.Length, maxDisplayLength) + TruncationMarker.Length);
            int consecutiveMarkCount = 0;
            int displayLength = 0;
            scannedCodePoints = 0;
            bool exhausted = false;

            for (int i = 0; i < value.Length; )
            {
                // The limits are checked before reading, so input that ends exactly at a limit is
                // not marked as truncated. With a limit of 100, a 100-code-point string comes back
                // unmarked, while a 101-code-point string gets the marker.
                if (displayLength >= maxDisplayLength || scannedCodePoints >= maxScannedCodePoints)
                {
                    exhausted = true;
                    break;
                }

                char ch = value[i];
                int codePoint;
                int charCount;
                UnicodeCategory category;
                // A valid surrogate pair is one code point and counts once against each budget. A
                // lone surrogate falls to the else branch, gets category Surrogate and is
                // replaced.
                if (char.IsHighSurrogate(ch) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    codePoint = char.ConvertToUtf32(ch, value[i + 1]);
                    charCount = 2;
                    category = CharUnicodeInfo.GetUnicodeCategory(value, i);
                }
                else
                {
                    codePoint = ch;
                    charCount = 1;
                    category = CharUnicodeInfo.GetUnicodeCategory(ch);
                }

                bool isMark = category == UnicodeCategory.NonSpacingMark
                           || category == UnicodeCategory.EnclosingMark;
                // The two ranges are the variation selector blocks named in the remarks.
                bool isDangerous = codePoint >= 0xFE00 && codePoint <= 0xFE0F
                                || codePoint >= 0xE0100 && codePoint <= 0xE01EF
                                || category == UnicodeCategory.LineSeparator
                                || category == UnicodeCategory.ParagraphSeparator
                                || category == UnicodeCategory.Control
                                || category == UnicodeCategory.Format
                                || category == UnicodeCategory.Surrogate
                                || category == UnicodeCategory.PrivateUse;

                if (isDangerous)
                {
                    // Resetting the count means marks that follow a replaced character start a new
                    // run.
                    consecutiveMarkCount = 0;
                    output.Append('�');
                    displayLength++;
                }
                else if (isMark)
                {
                    // Example: a base letter followed by five marks emits the base, two marks and
                    // one U+FFFD, and the last two marks are dropped. displayLength grows by 4
                    // while scannedCodePoints grows by 6.
                    consecutiveMarkCount++;
                    if (consecutiveMarkCount <= CombiningMarkRunCap)
                    {
                        output.Append(value, i, charCount);
                        displayLength++;
                    }
                    else if (consecutiveMarkCount == CombiningMarkRunCap + 1)
                    {
                        output.Append('�');
                        displayLength++;
                    }
                    // 4th+ consecutive mark: dropped silently (no further glyph).
                }
                else
                {
                    consecutiveMarkCount = 0;
                    output.Append(value, i, charCount);
                    displayLength++;
                }

                // Every code point is counted here, dropped ones included, so the scan budget
                // bounds the work done on input that emits nothing.
                scannedCodePoints++;
                i += charCount;
            }

            if (exhausted)
            {
                output.Append(TruncationMarker);
            }

            return output.ToString();
        }
    }
}
