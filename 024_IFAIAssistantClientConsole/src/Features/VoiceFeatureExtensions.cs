using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Features;
using IF.AI.Assistant.Abstractions.Memory;
using IF.AI.Assistant.Abstractions.Speech;
using IF.AI.Assistant.Adapter.Audio.NAudio;
using IF.AI.Assistant.Adapter.Speech.Azure.Native;
using IF.AI.Assistant.Core.Memory;
using IF.AI.Assistant.Core.Tools;
using IF.AI.Assistant.Workspace;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Client.Console.Features;

/// <summary>
/// Extension methods for adding voice features to the assistant builder.
/// </summary>
public static class VoiceFeatureExtensions
{
    /// <summary>
    /// Adds voice TTS/STT features to the service collection using configuration.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration section containing voice settings.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddVoice(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Check if enabled
        if (!configuration.GetValue("Enabled", false))
        {
            return services;
        }

        // Reached only when "Enabled" is true; a missing key counts as disabled.
        var options = new VoiceOptions();
        configuration.Bind(options);

        return services.AddVoice(a =>
        {
            a.ApiKey = options.ApiKey;
            a.Region = options.Region;
            a.Language = options.Language;
            a.VoiceName = options.VoiceName;
        });
    }

    /// <summary>
    /// Adds voice TTS/STT features to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configure">Action to configure voice options.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddVoice(
        this IServiceCollection services,
        Action<VoiceOptions> configure)
    {
        var options = new VoiceOptions();
        // Unlike the console shell overload, configure is required here and is called without a
        // null check.
        configure(options);

        // Skip if not configured
        if (string.IsNullOrEmpty(options.ApiKey) || string.IsNullOrEmpty(options.Region))
        {
            // Without both key and region nothing voice-related is registered, so VoiceFeature
            // later finds no ITextToSpeech and disables itself.
            return services;
        }

        services.AddSingleton(options);

        services.AddSingleton<IAudioPlayer, NAudioPlayer>();

        // Register speech configuration
        services.AddSingleton(sp =>
        {
            // Check for persisted voice preference
            var savedSettings = new GlobalSettings(filename: "voice-settings.json");
            // A saved voice takes priority over configuration, so a choice made through VoiceTool
            // survives restarts.
            var savedVoiceName = savedSettings.Get<string>("voiceName", null);
            // The order is saved setting, then configured name, then the built-in default.
            var voiceName = savedVoiceName ?? options.VoiceName ?? "en-US-AvaNeural";

            // Determine speech locale - use memory preference if available
            var memory = sp.GetService<IUserMemory>();
            // The user's preferred language, when it is set and not blank, replaces the configured
            // language as the recognition locale.
            string? speechLocale = options.Language;
            if (memory?.Profile.PreferredLanguage is { } preferredLang && !string.IsNullOrWhiteSpace(preferredLang))
            {
                speechLocale = VoiceTool.MapLanguageToSpeechLocale(preferredLang);
            }

            // Built once; TTS and STT share this instance, so VoiceFeature's later VoiceName
            // change is seen through this same object.
            return new SpeechConfiguration
            {
                ApiKey = options.ApiKey,
                Region = options.Region,
                Language = speechLocale,
                VoiceName = voiceName,
                EnableNoiseSuppression = true,
                NoiseSuppressionLevel = NoiseSuppressionLevel.High,
                EnableAutoGainControl = true,
                SilenceTimeoutMs = 2000,
                InitialSilenceTimeoutMs = 5000,
                ProfanityFilter = ProfanityOption.Masked,
                // IAudioPlayer.PlayAsync takes WAV, so the synthesizer is asked for RIFF audio.
                OutputFormat = SpeechOutputFormat.Riff24Khz16BitMonoPcm
            };
        });

        // Register TTS using native Azure Speech SDK
        services.AddSingleton<ITextToSpeech>(sp =>
        {
            var speechConfig = sp.GetRequiredService<SpeechConfiguration>();
            var audioPlayer = sp.GetRequiredService<IAudioPlayer>();
            return new NativeAzureTextToSpeech(speechConfig, audioPlayer);
        });

        // Register STT using native Azure Speech SDK
        services.AddSingleton<ISpeechToText>(sp =>
        {
            var speechConfig = sp.GetRequiredService<SpeechConfiguration>();
            return new NativeAzureSpeechToText(speechConfig);
        });

        // Register VoiceTool
        services.AddSingleton<ITool>(sp =>
        {
            var tts = sp.GetRequiredService<ITextToSpeech>();
            // Falls back to an empty memory so the tool can be built even when no user memory is
            // registered.
            var memory = sp.GetService<IUserMemory>() ?? new NullUserMemory();
            var voiceSettings = new GlobalSettings(filename: "voice-settings.json");
            return new VoiceTool(tts, memory, newVoice =>
            {
                // Voice changes are written to the same file that the speech configuration factory
                // reads at startup.
                voiceSettings.Set("voiceName", newVoice);
            });
        });

        // Register as a feature (marker for discovery)
        services.AddSingleton<IAssistantFeature, VoiceFeature>();

        return services;
    }
}

/// <summary>
/// Configuration options for voice features.
/// </summary>
public class VoiceOptions
{
    /// <summary>Gets or sets the Azure Speech API key.</summary>
    public string? ApiKey { get; set; }

    /// <summary>Gets or sets the Azure region (e.g., "eastus").</summary>
    public string? Region { get; set; }

    /// <summary>Gets or sets the speech recognition language.</summary>
    public string Language { get; set; } = "en-US";

    /// <summary>Gets or sets the TTS voice name.</summary>
    public string? VoiceName { get; set; }
}

/// <summary>
/// Voice feature that enables text-to-speech and speech-to-text capabilities.
/// Validates configured voice at startup and auto-corrects if invalid.
/// </summary>
public class VoiceFeature : AssistantFeatureBase
{
    /// <inheritdoc />
    public override string Name => "Voice";

    /// <inheritdoc />
    public override async Task InitializeAsync(IServiceProvider services)
    {
        var tts = services.GetService<ITextToSpeech>();
        // Missing TTS means AddVoice skipped registration, so the feature reports itself disabled
        // instead of failing.
        if (tts == null)
        {
            IsEnabled = false;
            Log("Disabled - AzureSpeech credentials not configured");
            return;
        }

        // Validate and auto-correct voice
        var speechConfig = services.GetService<SpeechConfiguration>();
        var voiceSettings = new GlobalSettings(filename: "voice-settings.json");
        var currentVoiceName = speechConfig?.VoiceName ?? "en-US-AvaNeural";

        var memory = services.GetService<IUserMemory>();
        // This locale comes only from the memory preference, and may differ from the configured
        // Language used for recognition.
        var speechLocale = VoiceTool.MapLanguageToSpeechLocale(memory?.Profile.PreferredLanguage);

        try
        {
            // The voice members live on IVoiceSelectableTextToSpeech; a TTS without them lands in
            // the catch below and keeps its voice.
            var selectable = (IVoiceSelectableTextToSpeech)tts;
            var voices = await selectable.GetAvailableVoicesAsync(speechLocale);
            // Exact match first in wording, but the Contains test also lets a partial name such as
            // "Ava" match a longer name.
            var matchedVoice = voices.FirstOrDefault(v =>
                string.Equals(v.ShortName, currentVoiceName, StringComparison.OrdinalIgnoreCase) ||
                v.ShortName.Contains(currentVoiceName, StringComparison.OrdinalIgnoreCase));

            if (matchedVoice != null)
            {
                // Differs only when the match was by case or by substring; then the exact name is
                // applied and saved.
                if (matchedVoice.ShortName != currentVoiceName)
                {
                    // Align to exact Azure voice name (casing fix)
                    currentVoiceName = matchedVoice.ShortName;
                    selectable.SetVoice(currentVoiceName);
                    voiceSettings.Set("voiceName", currentVoiceName);
                    if (speechConfig != null) speechConfig.VoiceName = currentVoiceName;
                }
            }
            else
            {
                // Auto-correct to first available voice for this locale
                var fallback = voices.FirstOrDefault()?.ShortName ?? "en-US-AvaNeural";
                Log($"Voice '{currentVoiceName}' not found for locale '{speechLocale}', using {fallback}");
                currentVoiceName = fallback;
                selectable.SetVoice(currentVoiceName);
                voiceSettings.Set("voiceName", currentVoiceName);
                if (speechConfig != null) speechConfig.VoiceName = currentVoiceName;
            }
        }
        catch (Exception ex)
        {
            // Lookup failure leaves the current voice unchanged and still enables the feature.
            Log($"Warning - Could not validate voice: {ex.Message}");
        }

        IsEnabled = true;
        Log($"Enabled ({currentVoiceName})");
    }

    /// <inheritdoc />
    public override ValueTask DisposeAsync() => default;
}
