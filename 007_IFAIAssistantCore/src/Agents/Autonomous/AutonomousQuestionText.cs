using System;
using System.Text;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// Cleans and checks the text of the questions the autonomous agent puts to the user.
/// </summary>
internal static class AutonomousQuestionText
{
    /// <summary>
    /// Validates the model's request. Returns false with a corrective message
    /// when there is nothing to send — an empty question, or options that
    /// cannot be dispatched back intact.
    /// </summary>
    public static bool TryClean(AutonomousQuestionRequest? request, out string text, out System.Collections.Generic.IReadOnlyList<string> options, out string rejection)
    {
        // Every out value is set first, so each rejection path leaves empty text and options
        // rather than unassigned ones.
        text = string.Empty;
        options = Array.Empty<string>();
        rejection = string.Empty;

        // A null request or null text cleans to empty and is rejected as an empty question. Length
        // is measured after cleaning, so collapsed whitespace does not count toward the 300.
        string question = CleanLine(request?.Text);
        if (question.Length == 0)
        {
            rejection = "the question is empty.";
            return false;
        }
        if (question.Length > 300)
        {
            rejection = "the question is longer than 300 characters.";
            return false;
        }

        var clean = new System.Collections.Generic.List<string>();
        // Case-insensitive, so "Yes" and "yes" are one option, and the first spelling is the one
        // kept.
        var seen = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string raw in request?.Options ?? Array.Empty<string>())
        {
            string option = CleanLine(raw);
            // Blank and repeated options are dropped silently rather than rejected.
            if (option.Length == 0 || !seen.Add(option))
            {
                continue;
            }
            if (option.Length > 60)
            {
                rejection = "an option is longer than 60 characters.";
                return false;
            }
            clean.Add(option);
        }
        // Counted after dropping, so ["a", "A", "b", " ", "c", "d"] leaves four and passes.
        if (clean.Count > 4)
        {
            rejection = "the question has more than 4 options.";
            return false;
        }
        // Matched on the cleaned text, so "api\tkey" has already become "api key" and is caught.
        if (SecretSeeking.IsMatch(question) || clean.Exists(o => SecretSeeking.IsMatch(o)))
        {
            rejection = "a question may not ask for passwords, keys, codes or other secrets.";
            return false;
        }

        text = question;
        options = clean;
        return true;
    }

    /// <summary>
    /// Lower-cases and strips punctuation, so "Yes." and "yes" compare equal.
    /// </summary>
    public static string Normalize(string text)
    {
        var sb = new StringBuilder(text.Length);
        bool pendingSpace = false;
        // Runs of anything but letters and digits become one space, and none lead or trail: "
        // Yes, please! " gives "yes please".
        foreach (char c in text)
        {
            if (char.IsLetterOrDigit(c))
            {
                if (pendingSpace && sb.Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(char.ToLowerInvariant(c));
                pendingSpace = false;
            }
            else
            {
                pendingSpace = true;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Trims an answer before it becomes transcript — scrubbed, and capped, so
    /// a pasted log cannot flood the model's context.
    /// </summary>
    public static string? CleanAnswer(string? answer)
    {
        if (string.IsNullOrWhiteSpace(answer))
        {
            return null;
        }
        string trimmed = answer.Trim();
        // The 2000-character cap applies to the trimmed text, before scrubbing.
        if (trimmed.Length > 2000)
        {
            trimmed = trimmed.Substring(0, 2000);
        }
        // A typed secret would otherwise stay in the transcript unredacted.
        return IF.AI.Assistant.Core.Context.ConversationSummarizer.ScrubSecrets(trimmed);
    }

    /// <summary>
    /// Keeps the model's progress line a single, bounded line.
    /// </summary>
    public static string? CleanProgress(string? value, int maxChars)
    {
        string clean = CleanLine(value);
        if (clean.Length == 0)
        {
            return null;
        }
        // maxChars must be at least 1 whenever the line is longer. The cut keeps maxChars - 1
        // characters plus the ellipsis: maxChars 10 on a 15-character line gives 9 characters and
        // "…", or fewer if the cut ends in spaces.
        return clean.Length <= maxChars ? clean : clean.Substring(0, maxChars - 1).TrimEnd() + "…";
    }

    /// <summary>
    /// Collapses any control characters and whitespace runs into single spaces.
    /// </summary>
    private static string CleanLine(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        var sb = new StringBuilder(value.Length);
        bool space = false;
        foreach (char c in value)
        {
            if (char.IsControl(c) || char.IsWhiteSpace(c))
            {
                space = true;
                continue;
            }
            // A space is written only before the next kept character, so leading and trailing
            // whitespace vanish: "  a\r\n\tb " gives "a b".
            if (space && sb.Length > 0)
            {
                sb.Append(' ');
            }
            sb.Append(c);
            space = false;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Asking for a credential is never the agent's job, so a question that
    /// seeks one is rejected.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex SecretSeeking = new(
        @"\b(password|passcode|passphrase|pass phrase|api[ _-]?key|access token|auth token|secret|credentials?|private key|ssh key|one[ -]time code|otp|connection string|recovery code)s?\b",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
}
