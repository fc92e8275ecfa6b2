using System;
using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Core.Conversation
{
    /// <summary>
    /// Hybrid turn detector combining time-based and pattern-based signals.
    /// Uses heuristics for completion scoring.
    /// </summary>
    public sealed class HybridTurnDetector
    {
        // Syntax patterns that indicate incomplete utterances
        private static readonly string[] IncompleteEndings =
        {
            // Conjunctions
            " and", " or", " but", " because", " since", " although", " if",
            " when", " while", " unless", " until", " whether", " that",
            " which", " who", " where", " how", " then",

            // Continuations
            " and then", " but then", " so then", " to", " for", " with",
            " in", " on", " at", " by", " from", " into", " about", " through", " after", " before",

            // Articles and prepositions
            " a", " an", " the",

            // Filler words commonly used while thinking
            " um", " uh", " er", " uh", " umm", " uhh", " like", " you know",
            " I mean", " well", " so", " anyway", " actually", " basically",
            " honestly", " literally", " right", " okay", " OK",

            // Auxiliary verbs (clearly incomplete without main verb)
            " more", " less", " some", " any", " most",
            " to be", " to do", " to have", " to make", " to get",
            " is", " are", " was", " were", " have", " has", " had",
            " want", " need", " would", " could", " should", " might",
            " can", " will", " going to",

            // Partial sentence starters (sentence just started)
            " and I", " but I", " so I", " because I", " that I",
            " and they", " but they", " so they", " and it", " but it", " so it",

            // Contextual continuations
            " so anyway", " but anyway", " well anyway", " you see",
            " thing is", " point is"
        };

        // Filler phrases that shouldn't be considered complete
        private static readonly string[] FillerPhrases =
        {
            "so", "well", "anyway", "ok", "okay", "right", "yeah", "yes", "no",
            "um", "uh", "er", "umm", "uhh", "hmm", "hm", "ah", "oh",
            "like", "actually", "basically", "honestly", "literally",
            "and then", "but then", "so then", "um and then", "umm and then",
            "well anyway", "so anyway", "but anyway", "ok so", "okay so",
            "you know", "i mean", "i guess", "i think", "i don't know"
        };

        private readonly ConversationFlowOptions _options;

        public HybridTurnDetector(ConversationFlowOptions options = null)
        {
            _options = options ?? new ConversationFlowOptions();
        }

        /// <summary>
        /// Evaluates whether the user's turn is complete based on transcript and silence duration.
        /// </summary>
        /// <param name="transcript">The current speech transcript</param>
        /// <param name="silenceDuration">Duration since last speech</param>
        /// <returns>Turn decision indicating whether to continue listening, wait, or complete turn</returns>
        public TurnDecision Evaluate(string transcript, TimeSpan silenceDuration)
        {
            // Order matters: reaching MaxSilenceThreshold completes regardless of content, and
            // only silence between the two thresholds is scored.
            if (string.IsNullOrWhiteSpace(transcript))
            {
                return TurnDecision.StillSpeaking;
            }

            // If silence has exceeded max threshold, force completion
            if (silenceDuration >= _options.MaxSilenceThreshold)
            {
                return TurnDecision.Complete;
            }

            // If silence is below minimum, keep listening
            if (silenceDuration < _options.MinSilenceThreshold)
            {
                return TurnDecision.StillSpeaking;
            }

            // Calculate completion score
            var completionScore = CalculateCompletionScore(transcript, silenceDuration);

            // Apply thresholds
            if (completionScore >= _options.CompletionThreshold)
            {
                return TurnDecision.Complete;
            }

            return completionScore >= _options.MaybeCompleteThreshold ? TurnDecision.MaybeComplete : TurnDecision.StillSpeaking;
        }

        /// <summary>
        /// Calculates a completion score (0-100) based on multiple signals.
        /// </summary>
        public int CalculateCompletionScore(string transcript, TimeSpan silenceDuration)
        {
            double score = 0;

            // Signal 1: Silence duration (max 40 points)
            // More silence = more likely complete
            double silenceRatio = silenceDuration.TotalMilliseconds / _options.MaxSilenceThreshold.TotalMilliseconds;
            // silenceRatio is below 1 when reached from Evaluate; the cap applies to direct
            // callers. Example: with MaxSilenceThreshold 1500 ms and 600 ms of silence, 0.4 × 40
            // gives 16 points.
            score += Math.Min(silenceRatio * 40, 40);

            // Signal 2: Syntax completeness (35 points)
            if (_options.UseSyntaxDetection)
            {
                bool looksIncomplete = IsLikelyIncomplete(transcript);
                if (!looksIncomplete)
                {
                    // Complete-looking syntax earns 35. With syntax detection off, a flat 17 is
                    // added instead, about half.
                    score += 35;
                }
                // Incomplete syntax gives 0 points
            }
            else
            {
                // Without syntax detection, give partial points
                score += 17;
            }

            // Signal 3: Utterance length/complexity (15 points)
            int wordCount = CountWords(transcript);
            // Example total: 16 from silence, 35 from syntax, 15 for enough words and 10 for a
            // final '.' gives 76.
            if (wordCount >= _options.MinWordsForCompletion)
            {
                score += 15;
            }
            else if (wordCount >= 2)
            {
                score += 8;
            }

            // Signal 4: Ends with punctuation or natural pause (10 points)
            string trimmed = transcript.TrimEnd();
            if (trimmed.EndsWith("?") || trimmed.EndsWith(".") || trimmed.EndsWith("!"))
            {
                score += 10;
            }
            else if (trimmed.EndsWith(",") || trimmed.EndsWith(";"))
            {
                // The penalty can take the sum below zero; it is clamped below.
                score -= 5; // Penalty for continuation punctuation
            }

            // The score is clamped to 0–100 before rounding, so the result always lies in that
            // range.
            return (int)Math.Round(Math.Max(0, Math.Min(100, score)));
        }

        /// <summary>
        /// Checks if the transcript appears to be an incomplete utterance.
        /// </summary>
        public bool IsLikelyIncomplete(string transcript)
        {
            if (string.IsNullOrWhiteSpace(transcript))
            {
                return true;
            }

            string trimmed = transcript.TrimEnd();
            string lower = trimmed.ToLowerInvariant();

            // Remove trailing punctuation for comparison
            string lowerNoPunct = lower.TrimEnd('.', '?', '!', ',', ';', ':');

            // Check if utterance is just filler words (exact match or ends with filler)
            foreach (string filler in FillerPhrases)
            {
                // Fillers include "yes", "no", "right" and "okay", so any transcript ending in one
                // of them, such as "turn right.", counts as incomplete. The space prefix keeps
                // "also" from matching "so".
                if (lowerNoPunct == filler || lowerNoPunct.EndsWith(" " + filler))
                {
                    return true; // Just filler words - definitely incomplete
                }
            }

            // Check if utterance ends with incomplete patterns
            foreach (string ending in IncompleteEndings)
            {
                if (lowerNoPunct.EndsWith(ending, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            // Check if very short (single word with punctuation)
            int wordCount = CountWords(transcript);
            // Words are counted on the original transcript, where punctuation stays attached to
            // words.
            if (wordCount < 2)
            {
                return true; // Single word is likely incomplete
            }

            // If it ends with proper sentence punctuation, likely complete
            char lastChar = lower[lower.Length - 1];
            if (lastChar == '.' || lastChar == '?' || lastChar == '!')
            {
                return false;
            }

            // Default to assuming complete if no incompleteness signals were found
            return false;
        }

        private static int CountWords(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            // This splits only on space, tab, CR and LF, so other whitespace and punctuation stay
            // inside words.
            return text.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }
}
