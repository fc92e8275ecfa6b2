/*
 * Declares enums for chunking, recognition outcome, conversation state, noise suppression and turn
 * completion. None of them carries a JSON converter attribute, so System.Text.Json writes them as
 * numbers by default, and member order then decides any stored value.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public enum ChunkingMode
{
    Paragraph,
    Sentence,
    None
}

public enum SpeechRecognitionReason
{
    RecognizedSpeech,
    NoMatch,
    Cancelled,
    Error
}

public enum ConversationState
{
    Idle,
    Listening,
    Thinking,
    Processing,
    Speaking,
    Interrupted,
    WaitingForMore,
}

public enum NoiseSuppressionLevel
{
    None,
    Low,
    Medium,
    High
}

public enum TurnDecision
{
    StillSpeaking,
    MaybeComplete,
    Complete
}
