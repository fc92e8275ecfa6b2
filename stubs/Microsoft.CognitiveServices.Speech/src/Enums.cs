// Stands in for the result, cancellation and option enums of the Microsoft.CognitiveServices.Speech SDK
// (only the names the speech adapter uses).
namespace Microsoft.CognitiveServices.Speech;

public enum ResultReason { NoMatch, Canceled, RecognizingSpeech, RecognizedSpeech, SynthesizingAudioCompleted, VoicesListRetrieved }

public enum CancellationReason { Error = 1, EndOfStream = 2, CancelledByUser = 3 }

public enum CancellationErrorCode { NoError, AuthenticationFailure, BadRequest, TooManyRequests, Forbidden, ConnectionFailure, ServiceTimeout, ServiceError, ServiceUnavailable, RuntimeError }

public enum ProfanityOption { Masked, Removed, Raw }

public enum SpeechSynthesisOutputFormat { Raw16Khz16BitMonoPcm, Audio16Khz32KBitRateMonoMp3, Audio24Khz48KBitRateMonoMp3, Riff16Khz16BitMonoPcm, Riff24Khz16BitMonoPcm }

public enum SynthesisVoiceGender { Unknown, Female, Male, Neutral }

public enum SynthesisVoiceType { OnlineNeural = 1, OnlineStandard, OfflineNeural, OfflineStandard }
