using System;

namespace IF.AI.Assistant.Abstractions.Speech;

/// <summary>
/// Configuration options for conversation flow completion detection.
/// Controls timing, thresholds, and behavior for detecting when a user has finished speaking.
/// These options are designed to be populated from external configuration sources
/// (JSON files, environment variables, feature flags, etc.)
/// </summary>
public sealed class ConversationFlowOptions
{
    /// <summary>
    /// Minimum silence before considering completion (aggressive mode).
    /// Triggered when completion score is high.
    /// Default: 5 seconds (5000ms).
    /// </summary>
    public TimeSpan MinSilenceThreshold { get; set; } = TimeSpan.FromMilliseconds(5000);

    /// <summary>
    /// Maximum silence before deciding not to wait (conservative mode).
    /// Used when completion score is low.
    /// Default: 20 seconds (20000ms).
    /// </summary>
    public TimeSpan MaxSilenceThreshold { get; set; } = TimeSpan.FromMilliseconds(20000);

    /// <summary>
    /// Minimum words required before considering completion.
    /// Filters out very short utterances (e.g., "okay", "yes").
    /// Default: 8 words.
    /// </summary>
    public int MinWordsForCompletion { get; set; } = 8;

    /// <summary>
    /// Whether to use intelligent syntax-based detection.
    /// If false, will only use silence duration without syntax analysis.
    /// Default: true.
    /// </summary>
    public bool UseSyntaxDetection { get; set; } = true;

    /// <summary>
    /// Completion score threshold for "definitely done" thinking level.
    /// Used for dynamic timeout selection.
    /// Default: 90.
    /// </summary>
    public int CompletionThreshold { get; set; } = 90;

    /// <summary>
    /// Completion score threshold for "maybe done" thinking level.
    /// Used for dynamic timeout selection.
    /// Default: 75.
    /// </summary>
    public int MaybeCompleteThreshold { get; set; } = 75;

    /// <summary>
    /// Whether to accumulate partial utterances across pauses.
    /// When enabled, keeps speech alive during timing decisions,
    /// allowing users to "think out loud" and pause without ending.
    /// Default: true.
    /// </summary>
    public bool AccumulateUtterances { get; set; } = true;

    /// <summary>
    /// Maximum duration for a single utterance accumulation.
    /// Prevents runaway recordings. Default: 30 seconds.
    /// </summary>
    public TimeSpan MaxUtteranceDuration { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Patience timer after user words. Once the user has spoken, the system
    /// gives them this much time to think during silence — but any new speech
    /// resets the window. Does not count down during TTS playback or streaming.
    /// Once elapsed with no speech, the utterance is submitted.
    /// Default: 10 seconds (10000ms).
    /// </summary>
    public TimeSpan MinPatienceAfterSpeech { get; set; } = TimeSpan.FromMilliseconds(10000);
}
