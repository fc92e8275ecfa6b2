/*
 * Declares enums for profanity handling, audio output format and voice gender. Unknown is member 0
 * of VoiceGender, so it is the value of default(VoiceGender).
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public enum ProfanityOption
{
    Raw,
    Masked,
    Removed
}

public enum SpeechOutputFormat
{
    Raw16Khz16BitMonoPcm,
    Audio16Khz32KBitRateMonoMp3,
    Audio24Khz48KBitRateMonoMp3,
    Riff16Khz16BitMonoPcm,
    Riff24Khz16BitMonoPcm
}

public enum VoiceGender
{
    Unknown,
    Female,
    Male,
    Neutral
}
