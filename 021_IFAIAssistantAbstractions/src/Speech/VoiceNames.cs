/*
 * Checks a voice name by length and pattern. It must be non-empty and at most 128 characters,
 * begin with an ASCII letter or digit, and continue with only letters, digits, dots, underscores,
 * colons or hyphens.
 */
using System.Text.RegularExpressions;

namespace IF.AI.Assistant.Abstractions.Speech
{
    /// <summary>
    /// Full-match voice-name validation.
    /// </summary>
    public static class VoiceNames
    {
        public const int MaxLength = 128;

        private static readonly Regex Pattern = new Regex(
            "^[A-Za-z0-9][A-Za-z0-9._:-]*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static bool IsValid(string voiceName)
        {
            if (string.IsNullOrEmpty(voiceName)) return false;
            if (voiceName.Length > MaxLength) return false;
            return Pattern.IsMatch(voiceName);
        }
    }
}
