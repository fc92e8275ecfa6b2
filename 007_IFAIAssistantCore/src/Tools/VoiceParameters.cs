/*
 * Holds the arguments of a voice-management tool call, read from JSON under camelCase names, with
 * each property's Description text telling the caller which values to send. Every property is
 * nullable, so any argument left out stays null, and which properties matter depends on Action.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Parameters for voice management tool.
    /// Allows AI to discover available voices, preview them, and change the active voice.
    /// </summary>
    public sealed class VoiceParameters
    {
        /// <summary>
        /// A plain string rather than an enum, so values other than the four named ones still bind.
        /// </summary>
        [JsonPropertyName("action")]
        [Description("Action to perform: 'list' (show voices), 'preview' (hear sample), 'set' (change voice), 'current' (show current)")]
        public string? Action { get; set; }

        [JsonPropertyName("voiceName")]
        [Description("Voice name for 'set' or 'preview' actions, e.g. 'en-US-JennyNeural' or just 'Jenny'")]
        public string? VoiceName { get; set; }

        /// <summary>
        /// Stays null when omitted, since nothing in this class applies the en-US default.
        /// </summary>
        [JsonPropertyName("locale")]
        [Description("Filter voices by locale for 'list' action, e.g. 'en-US', 'en-GB'. Defaults to 'en-US'")]
        public string? Locale { get; set; }

        [JsonPropertyName("gender")]
        [Description("Filter voices by gender for 'list' action: 'male', 'female', 'm', or 'f'")]
        public string? Gender { get; set; }

        [JsonPropertyName("sampleText")]
        [Description("Custom text to speak for 'preview' action. Uses default greeting if not provided")]
        public string? SampleText { get; set; }
    }
}
