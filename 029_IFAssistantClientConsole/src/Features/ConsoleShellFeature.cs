/*
 * Registers the interactive console shell and the optional Azure speech services in a
 * dependency-injection container. AddConsoleShell builds an options object, stores it as a
 * singleton, and creates the shell lazily from the assistant mind, the first registered workspace
 * and whichever speech, audio, hat and session services exist. AddVoice registers audio playback,
 * one shared speech configuration, text-to-speech, speech-to-text and a voice tool, but only when
 * an API key and a region are set. VoiceFeature then checks the chosen voice against the voices
 * for the user's locale at start-up and saves any replacement to voice-settings.json.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Features;
using IF.Assistant.Abstractions.Directives;
using IF.Assistant.Abstractions.FileSystem;
using IF.Assistant.Abstractions.Memory;
using IF.Assistant.Abstractions.Roles;
using IF.Assistant.Abstractions.Session;
using IF.Assistant.Abstractions.Speech;
using IF.Assistant.Adapter.Audio.NAudio;
using IF.Assistant.Adapter.Speech.Azure.Native;
using IF.Assistant.Core.Memory;
using IF.Assistant.Core.Speech;
using IF.Assistant.Core.Tools;
using IF.Assistant.Workspace;

namespace IF.Assistant.Client.Console.Features;

/// <summary>
/// Service registration extensions for ConsoleShell.
/// </summary>
public static class ConsoleShellFeatureExtensions
{
    /// <summary>
    /// Register ConsoleShell via configuration section binding.
    /// </summary>
    public static IServiceCollection AddConsoleShell(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        var options = new ConsoleShellOptions();
        // Bind fills only the keys present in the section, so absent keys keep the class defaults.
        configuration.Bind(options);

        // Copies the bound values into the delegate overload so both overloads end in the same
        // registration.
        return services.AddConsoleShell(opts => {
            opts.Title = options.Title;
            opts.HelpText = options.HelpText;
            opts.Prompt = options.Prompt;
            opts.GoodbyeMessage = options.GoodbyeMessage;
            opts.ThinkingSound = options.ThinkingSound;
            opts.ShowProgressIndicator = options.ShowProgressIndicator;
            opts.UseNaturalConversationFlow = options.UseNaturalConversationFlow;
            opts.ConversationFlowOptions = options.ConversationFlowOptions;
            opts.VoiceChunkingOptions = options.VoiceChunkingOptions;
        });
    }

    /// <summary>
    /// Register ConsoleShell feature that wires up the interactive console shell.
    /// </summary>
    public static IServiceCollection AddConsoleShell(
        this IServiceCollection services,
        Action<ConsoleShellOptions>? configure = null)
    {
        var options = new ConsoleShellOptions();
        // With no delegate the shell runs on the class defaults.
        configure?.Invoke(options);

        // This same instance is resolved in the factory below, which may set WorkspacePath on it.
        services.AddSingleton(options);

        // Register console shell directive marker interface
        services.TryAddSingleton<IShellDirective, ConsoleShellDirective>();

        // Register the ConsoleShell singleton
        services.AddSingleton(sp =>
        {
            var mind = sp.GetRequiredService<IAssistantMind>();
            var shellOptions = sp.GetRequiredService<ConsoleShellOptions>();

            // Optional dependencies - resolved from DI if available
            var speechToText = sp.GetService<ISpeechToText>();
            var textToSpeech = sp.GetService<ITextToSpeech>();
            var audioPlayer = sp.GetService<IAudioPlayer>();
            // A typed logger, null when logging is not registered.
            var loggerFactory = sp.GetService<ILogger<StreamingSpeechSynthesizer>>();
            var hatRack = sp.GetService<IHatRack>();
            var sessionManager = sp.GetService<ISessionManager>();

            // Create an initial assistant from the mind (default to canonical CLI workspace)
            var workspaceManager = sp.GetService<IUnifiedWorkspaceManager>();
            // The workspace manager is the one dependency whose absence stops construction.
            if (workspaceManager is null)
            {
                throw new InvalidOperationException(
                    "ConsoleShell requires an IUnifiedWorkspaceManager. Register one via AddWorkspace() before AddConsoleShell().");
            }
            // The factory is synchronous, so only the concrete manager with its synchronous
            // ListAll can be used here.
            var workspaces = workspaceManager is Workspace.UnifiedWorkspaceManager wm
                ? wm.ListAll()
                : throw new InvalidOperationException(
                    "ConsoleShell construction requires the in-memory UnifiedWorkspaceManager (which exposes a synchronous ListAll). " +
                    "Custom IUnifiedWorkspaceManager impls should register ConsoleShell via an IAssistantFeature.InitializeAsync hook " +
                    "instead of the DI factory.");
            // The first workspace in list order becomes the default; an empty list fails.
            var defaultWorkspace = workspaces.FirstOrDefault()
                ?? throw new InvalidOperationException(
                    "ConsoleShell requires at least one registered workspace. Configure AutoRegister in workspaces config or call RegisterExternalAsync.");
            // The shell's starting assistant comes from the mind for that default workspace.
            var defaultAssistant = mind.SpawnTrain(defaultWorkspace);

            // Set workspace path from default
            if (string.IsNullOrEmpty(shellOptions.WorkspacePath))
                shellOptions.WorkspacePath = defaultWorkspace.Path;

            return new ConsoleShell(
                defaultAssistant,
                shellOptions,
                speechToText,
                textToSpeech,
                audioPlayer,
                loggerFactory,
                hatRack,
                sessionManager);
        });

        return services;
    }
}

/// <summary>
/// Registers voice feature services with Azure Speech STT/TTS.
/// </summary>
public static class VoiceFeatureExtensions
{
    /// <summary>
    /// Register voice feature via configuration section binding.
    /// </summary>
    public static IServiceCollection AddVoice(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // A missing or unparsable Enabled key reads as false, so voice stays off unless it is
        // switched on explicitly.
        if (!configuration.GetValue<bool>("Enabled"))
            return services;

        var options = new VoiceOptions();
        configuration.Bind(options);

        return services.AddVoice(opts => {
            opts.ApiKey = options.ApiKey;
            opts.Region = options.Region;
            opts.Language = options.Language;
            opts.VoiceName = options.VoiceName;
        });
    }

    /// <summary>
    /// Register voice feature via lambda configuration.
    /// </summary>
    public static IServiceCollection AddVoice(
        this IServiceCollection services,
        Action<VoiceOptions> configure)
    {
        var options = new VoiceOptions();
        configure(options);

        // Without both credentials nothing is registered, not even VoiceFeature, so the shell gets
        // null speech and audio services.
        if (string.IsNullOrEmpty(options.ApiKey) || string.IsNullOrEmpty(options.Region))
            return services;

        services.AddSingleton(options);

        services.AddSingleton<IAudioPlayer, NAudioPlayer>();

        services.AddSingleton<SpeechConfiguration>(sp =>
        {
            var globalSettings = new GlobalSettings("voice-settings.json");
            // Precedence: a saved voiceName in voice-settings.json, then the configured VoiceName,
            // then en-US-AvaNeural; e.g. with no saved name and VoiceName unset the result is
            // en-US-AvaNeural.
            var effectiveVoice = globalSettings.Get<string>("voiceName") ?? options.VoiceName ?? "en-US-AvaNeural";

            // Determine speech language from user profile
            var userMemory = sp.GetService<IUserMemory>();
            // A non-blank profile language overrides the configured Language after mapping to a
            // speech locale; otherwise the configured value, en-US by default, stays.
            var effectiveLanguage = options.Language;
            var profileLanguage = userMemory?.Profile.PreferredLanguage;
            if (!string.IsNullOrWhiteSpace(profileLanguage))
                effectiveLanguage = VoiceTool.MapLanguageToSpeechLocale(profileLanguage);

            // Noise suppression, gain control, the 2000 ms and 5000 ms silence timeouts and masked
            // profanity are fixed here and not exposed through VoiceOptions.
            return new SpeechConfiguration
            {
                ApiKey = options.ApiKey,
                Region = options.Region,
                Language = effectiveLanguage,
                VoiceName = effectiveVoice,
                EnableNoiseSuppression = true,
                NoiseSuppressionLevel = NoiseSuppressionLevel.Maximum,
                EnableAutoGainControl = true,
                SilenceTimeoutMs = 2000,
                InitialSilenceTimeoutMs = 5000,
                ProfanityFilter = ProfanityOption.Masked,
            };
        });

        // Text-to-speech and speech-to-text are built from the same SpeechConfiguration singleton.
        services.AddSingleton<ITextToSpeech>(sp =>
        {
            var config = sp.GetRequiredService<SpeechConfiguration>();
            var audioPlayer = sp.GetRequiredService<IAudioPlayer>();
            return new NativeAzureTextToSpeech(config, audioPlayer);
        });

        services.AddSingleton<ISpeechToText>(sp =>
        {
            var config = sp.GetRequiredService<SpeechConfiguration>();
            return new NativeAzureSpeechToText(config);
        });

        // The tool's callback saves a newly chosen voice under the same key read above, so the
        // next SpeechConfiguration built starts with it.
        services.AddSingleton<ITool>(sp =>
        {
            var tts = sp.GetRequiredService<ITextToSpeech>();
            // Falls back to NullUserMemory when no user memory is registered.
            var userMemory = sp.GetService<IUserMemory>() ?? new NullUserMemory();
            var voiceSettings = new GlobalSettings("voice-settings.json");

            return new VoiceTool(tts, userMemory, newVoice =>
            {
                voiceSettings.Set("voiceName", newVoice);
            });
        });

        services.AddSingleton<IAssistantFeature, VoiceFeature>();
        return services;
    }
}

/// <summary>
/// Configuration options for voice feature services.
/// </summary>
public class VoiceOptions
{
    /// <summary>
    /// ApiKey and Region must both be non-empty for AddVoice to register anything.
    /// </summary>
    public string? ApiKey { get; set; }
    public string? Region { get; set; }
    public string Language { get; set; } = "en-US";
    public string? VoiceName { get; set; }
}

/// <summary>
/// Validates Azure Speech credentials and configures voice settings.
/// </summary>
public class VoiceFeature : AssistantFeatureBase
{
    public override string Name => "Voice";

    /// <summary>
    /// Without a registered ITextToSpeech the feature marks itself disabled and skips voice
    /// validation.
    /// </summary>
    public override async Task InitializeAsync(IServiceProvider services)
    {
        var tts = services.GetService<ITextToSpeech>();
        if (tts == null)
        {
            IsEnabled = false;
            Log("Disabled - AzureSpeech credentials not configured");
            return;
        }

        var speechConfig = services.GetService<SpeechConfiguration>();

        var globalSettings = new GlobalSettings("voice-settings.json");
        // Starts from the configured voice, falling back to en-US-AvaNeural when no
        // SpeechConfiguration is registered.
        var currentVoiceName = speechConfig?.VoiceName ?? "en-US-AvaNeural";

        // Use the user's preferred language from profile (if already loaded into DI)
        var userMemory = services.GetService<IUserMemory>();
        // The locale is derived from the profile language and is passed even when no profile
        // language is available.
        var speechLocale = VoiceTool.MapLanguageToSpeechLocale(userMemory?.Profile?.PreferredLanguage);

        try
        {
            var voices = await tts.GetAvailableVoicesAsync(speechLocale);
            // Matches by exact name or substring, and the first voice in list order wins; e.g.
            // "Ava" matches "en-US-AvaNeural".
            var matchingVoice = voices.FirstOrDefault(v =>
                string.Equals(v.ShortName, currentVoiceName, StringComparison.OrdinalIgnoreCase) ||
                v.ShortName.Contains(currentVoiceName, StringComparison.OrdinalIgnoreCase));

            // A partial match is replaced by the full short name, applied to the synthesizer,
            // saved, and written back to the shared configuration.
            if (matchingVoice != null && matchingVoice.ShortName != currentVoiceName)
            {
                currentVoiceName = matchingVoice.ShortName;
                tts.SetVoice(currentVoiceName);
                globalSettings.Set("voiceName", currentVoiceName);
                if (speechConfig != null)
                    speechConfig.VoiceName = currentVoiceName;
            }
            else if (matchingVoice == null)
            {
                // No match takes the first voice for the locale, or en-US-AvaNeural when the list
                // is empty.
                var fallbackVoice = voices.FirstOrDefault()?.ShortName ?? "en-US-AvaNeural";
                Log($"Voice '{currentVoiceName}' not found for locale '{speechLocale}', using {fallbackVoice}");
                currentVoiceName = fallbackVoice;
                tts.SetVoice(currentVoiceName);
                globalSettings.Set("voiceName", currentVoiceName);
                if (speechConfig != null)
                    speechConfig.VoiceName = currentVoiceName;
            }
        }
        catch (Exception ex)
        {
            // Any failure while listing voices keeps the current name, and the feature is still
            // enabled below.
            Log($"Warning - Could not validate voice: {ex.Message}");
        }

        IsEnabled = true;
        Log($"Enabled ({currentVoiceName})");
    }

    /// <summary>
    /// Nothing is held that needs releasing.
    /// </summary>
    public override ValueTask DisposeAsync() => default;
}
