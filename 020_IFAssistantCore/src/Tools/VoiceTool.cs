/*
 * Exposes an assistant tool that lists, previews, switches and reports text-to-speech voices from
 * a loosely typed parameters object. ExecuteAsync lower-cases the action and dispatches it to one
 * private handler. Preview and set both pass the user's input through ResolveVoiceNameAsync, which
 * turns a loose name into a voice ShortName from the provider's full list. Listing filters by
 * gender and, when no locale is given, by the locale that MapLanguageToSpeechLocale derives from
 * the user's preferred language. A successful set updates the speech engine first and then
 * notifies an optional callback.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Memory;
using IF.Assistant.Abstractions.Speech;
using IF.Assistant.Core.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.Assistant.Core.Tools;

/// <summary>
/// Tool for viewing and changing the assistant's voice.
/// </summary>
[ExecuteWhileSpeaking]
public sealed class VoiceTool : ITool
{
    private readonly ITextToSpeech _textToSpeech;
    /// <summary>
    /// Never null after construction, because both constructors fall back to a NullUserMemory.
    /// </summary>
    private readonly IUserMemory _userMemory;
    /// <summary>
    /// Optional callback that receives the resolved ShortName after SetVoice has been called; when
    /// it is null, no notification happens.
    /// </summary>
    private readonly Action<string>? _onVoiceChanged;
    private readonly ILogger<VoiceTool> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceTool"/> class.
    /// </summary>
    public VoiceTool(
        ITextToSpeech textToSpeech,
        Action<string>? onVoiceChanged = null,
        ILogger<VoiceTool>? logger = null)
        : this(textToSpeech, new NullUserMemory(), onVoiceChanged, logger)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceTool"/> class
    /// with user memory integration for language-aware locale defaults.
    /// </summary>
    public VoiceTool(
        ITextToSpeech textToSpeech,
        IUserMemory? userMemory,
        Action<string>? onVoiceChanged = null,
        ILogger<VoiceTool>? logger = null)
    {
        _textToSpeech = textToSpeech;
        // The fallback lets ListVoicesAsync read the user's profile without checking _userMemory
        // for null.
        _userMemory = userMemory ?? new NullUserMemory();
        _onVoiceChanged = onVoiceChanged;
        // A missing logger becomes the no-op NullLogger, so the warning calls in the handlers
        // never need a null check.
        _logger = logger ?? NullLogger<VoiceTool>.Instance;
    }

    /// <inheritdoc/>
    public string Name => "Voice";

    /// <inheritdoc/>
    public string Description =>
        "List available voices, preview them, or change the current voice. " +
        "Actions: 'list' to show available voices, 'preview' to hear a voice sample, " +
        "'set' to change voice, 'current' to show current voice. " +
        "Always include the results in your response.";

    /// <inheritdoc/>
    public Type ParameterType => typeof(VoiceParameters);

    /// <inheritdoc/>
    public async Task<ToolResult> ExecuteAsync(
        object parameters,
        CancellationToken cancellationToken = default)
    {
        // The constructors do not reject a null engine, so the check happens here. A Success
        // result carrying a hint is returned, not a Failure.
        if (_textToSpeech == null)
        {
            return ToolResult.Success("Voice mode is not enabled. Start with --voice flag to use voice features.");
        }

        // Anything that is not a VoiceParameters, including null, becomes an empty instance, which
        // behaves like a 'current' request.
        var p = parameters as VoiceParameters ?? new VoiceParameters();
        // Lower-casing lets 'LIST' or 'Set' match. A null action falls back to 'current'.
        var action = p.Action?.ToLowerInvariant() ?? "current";

        // Several aliases share handlers: 'sample' and 'try' act like 'preview', and 'change' acts
        // like 'set'.
        return action switch
        {
            "list" => await ListVoicesAsync(p.Locale, p.Gender, cancellationToken),
            "preview" or "sample" or "try" => await PreviewVoiceAsync(p.VoiceName, p.SampleText, cancellationToken),
            "change" or "set" => await SetVoiceAsync(p.VoiceName, cancellationToken),
            "current" => ToolResult.Success($"Current voice: {_textToSpeech.CurrentVoice}"),
            _ => ToolResult.Failure($"Unknown action '{action}'. Use 'list', 'preview', 'set', or 'current'.")
        };
    }

    private async Task<ToolResult> ListVoicesAsync(string? locale, string? gender, CancellationToken ct)
    {
        try
        {
            var currentVoice = _textToSpeech.CurrentVoice;
            var voices = await _textToSpeech.GetAvailableVoicesAsync(locale, ct);

            // Filter by gender if specified
            if (!string.IsNullOrEmpty(gender))
            {
                // Unrecognised gender text such as 'any' maps to Unknown, which skips the gender
                // filter instead of failing.
                var genderEnum = gender.ToLowerInvariant() switch
                {
                    "male" or "m" => VoiceGender.Male,
                    "female" or "f" => VoiceGender.Female,
                    _ => VoiceGender.Unknown
                };
                if (genderEnum != VoiceGender.Unknown)
                {
                    voices = voices.Where(v => v.Gender == genderEnum).ToList();
                }
            }

            // Filter by locale if not specified, default to the user's preferred language
            if (string.IsNullOrEmpty(locale))
            {
                // Applies only when the caller gave no locale. For example, a preferred language
                // of "de" maps to "de-DE" and keeps voices whose Locale starts with it. The
                // comparison ignores case, so a lower-cased full locale like "en-gb" still matches
                // "en-GB".
                var defaultLocale = MapLanguageToSpeechLocale(_userMemory.Profile.PreferredLanguage);
                voices = voices.Where(v => v.Locale.StartsWith(defaultLocale, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            // Reached when the provider returns nothing or when the gender and locale filters
            // remove every voice.
            if (!voices.Any())
            {
                return ToolResult.Success("No voices found matching the criteria.");
            }

            // Group by gender for easier browsing
            var grouped = voices.GroupBy(v => v.Gender).ToList();
            // The header count is the filtered total, which can exceed the number of lines shown,
            // since each gender is capped at ten entries.
            var result = new List<string>
            {
                $"Available voices ({voices.Count} total):",
                $"Current: {currentVoice}",
                ""
            };

            // Groups come out in the numeric order of the VoiceGender values.
            foreach (var group in grouped.OrderBy(g => g.Key))
            {
                result.Add($"== {group.Key} ==");
                // For example, 14 female voices show as 10 lines followed by "... and 4 more".
                foreach (var voice in group.Take(10)) // Limit per gender
                {
                    // The marker needs an exact, case-sensitive match between ShortName and the
                    // engine's CurrentVoice.
                    var isCurrent = voice.ShortName == currentVoice ? " [CURRENT]" : "";
                    // At most three styles are shown. With five styles, the first three appear
                    // followed by "...".
                    var styles = voice.Styles.Any() ? $" [styles: {string.Join(", ", voice.Styles.Take(3))}{(voice.Styles.Count > 3 ? "..." : "")}]" : "";
                    result.Add($"  {voice.ShortName} ({voice.LocalName}){isCurrent}{styles}");
                }
                if (group.Count() > 10)
                {
                    result.Add($"  ... and {group.Count() - 10} more");
                }
            }

            result.Add("");
            // These hint lines use fixed example names and do not depend on what was listed.
            result.Add("To preview a voice: action='preview', voiceName='en-US-JennyNeural'");
            result.Add("To change voice: action='set', voiceName='en-US-GuyNeural'");

            return ToolResult.Success(string.Join("\n", result));
        }
        catch (Exception ex)
        {
            // The catch also turns a cancelled listing into a Failure result, because
            // OperationCanceledException is an Exception.
            _logger.LogWarning(ex, "Voice tool failed to list voices for locale '{Locale}'", locale);
            return ToolResult.Failure($"Failed to list voices: {ex.Message}");
        }
    }

    private async Task<ToolResult> PreviewVoiceAsync(string? voiceName, string? sampleText, CancellationToken ct)
    {
        // A missing name fails before the provider is queried.
        if (string.IsNullOrEmpty(voiceName))
        {
            return ToolResult.Failure("Voice name is required for preview. Example: voiceName='en-US-JennyNeural' or voiceName='Jenny'");
        }

        try
        {
            // Try to find the voice (allow short names)
            var resolvedVoiceName = await ResolveVoiceNameAsync(voiceName, ct);
            if (resolvedVoiceName == null)
            {
                // Suggestions always come from female en-US voices, whatever the input was. Each
                // name is reduced to its last hyphen part with "Neural" removed, e.g.
                // "en-US-JennyNeural" becomes "Jenny".
                var suggestions = (await _textToSpeech.GetAvailableVoicesAsync("en-US", ct))
                    .Where(v => v.Gender == VoiceGender.Female)
                    .Take(5)
                    .Select(v => v.ShortName.Split('-').Last().Replace("Neural", ""));
                var suggestionText = string.Join(", ", suggestions);
                return ToolResult.Failure($"Voice '{voiceName}' not found. Try: {suggestionText}");
            }

            // Use custom sample or default based on voice
            var text = string.IsNullOrEmpty(sampleText)
                ? GetDefaultSampleText(resolvedVoiceName)
                : sampleText;

            // Add a timeout for voice preview - first use may need to download the neural model
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The linked source cancels when the caller cancels or after 15 seconds, whichever
            // happens first.
            timeoutCts.CancelAfter(TimeSpan.FromSeconds(15));

            try
            {
                // Preview speaks with the chosen voice but never calls SetVoice, so the current
                // voice stays unchanged.
                await _textToSpeech.SpeakWithVoiceAsync(text, resolvedVoiceName, timeoutCts.Token);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // Timeout occurred, not us cancelling
                _logger.LogWarning("Voice tool preview timed out for '{VoiceName}'", resolvedVoiceName);
                // The filter sends only the timeout here. When the caller itself cancelled, the
                // exception reaches the outer catch and becomes a generic Failure there.
                return ToolResult.Failure($"Preview of '{resolvedVoiceName}' timed out. The voice may be temporarily unavailable. Try action='set' to switch directly.");
            }

            return ToolResult.Success($"Previewed voice: {resolvedVoiceName}. To use this voice permanently, use action='set' with voiceName='{resolvedVoiceName}'.");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Voice tool failed to preview voice '{VoiceName}'", voiceName);
            return ToolResult.Failure($"Failed to preview voice '{voiceName}': {ex.Message}");
        }
    }

    private async Task<string?> ResolveVoiceNameAsync(string input, CancellationToken ct)
    {
        // Resolution searches voices from every locale (null locale), so a name like "Katja" can
        // resolve outside the user's language.
        var voices = await _textToSpeech.GetAvailableVoicesAsync(null, ct);

        // Try exact match
        var exactMatch = voices.FirstOrDefault(v => string.Equals(v.ShortName, input, StringComparison.OrdinalIgnoreCase));
        // Matches are tried from strictest to loosest: exact ShortName, then exact LocalName, then
        // a substring of ShortName, then a substring of LocalName. Within each stage, the first
        // voice in provider order wins.
        if (exactMatch != null) return exactMatch.ShortName;

        // Try matching just the name part (Jenny from en-US-JennyNeural)
        var nameMatch = voices.FirstOrDefault(v => string.Equals(v.LocalName, input, StringComparison.OrdinalIgnoreCase));
        if (nameMatch != null) return nameMatch.ShortName;

        // Try partial match
        var partialMatch = voices.FirstOrDefault(v =>
            v.ShortName.Contains(input, StringComparison.OrdinalIgnoreCase));
        // A short input like "Jen" returns the first ShortName that contains it, which may not be
        // the voice the user meant.
        if (partialMatch != null) return partialMatch.ShortName;

        // LocalName may be null here; the == true comparison treats a null name as no match.
        var localNameMatch = voices.FirstOrDefault(v =>
            v.LocalName?.Contains(input, StringComparison.OrdinalIgnoreCase) == true);
        return localNameMatch?.ShortName;
    }

    /// <summary>
    /// Maps a BCP 47 language code (e.g. "de", "es", "ja") to the Azure Speech
    /// full locale format (e.g. "de-DE", "es-ES", "ja-JP"). If the input is
    /// already in full locale format, it is returned trimmed and lower-cased.
    /// </summary>
    public static string MapLanguageToSpeechLocale(string? language)
    {
        // Null, empty or whitespace-only input defaults to "en-US".
        if (string.IsNullOrWhiteSpace(language))
        {
            return "en-US";
        }

        var code = language.Trim().ToLowerInvariant();

        // Already a full locale (e.g. "en-US", "de-DE")
        if (code.Length >= 4 && code[2] == '-')
        {
            // A hyphen at index 2 marks input as a full locale, returned lower-cased, e.g. " PT-br
            // " becomes "pt-br". "de-" is shorter than four characters, so it goes to the switch
            // and ends as "en-US".
            return code;
        }

        // Any code not listed, including three-letter codes, falls back to "en-US". Note that "pt"
        // maps to Brazilian Portuguese.
        return code switch
        {
            "bg" => "bg-BG",
            "de" => "de-DE",
            "es" => "es-ES",
            "fr" => "fr-FR",
            "it" => "it-IT",
            "ja" => "ja-JP",
            "ko" => "ko-KR",
            "nl" => "nl-NL",
            "pl" => "pl-PL",
            "pt" => "pt-BR",
            "ro" => "ro-RO",
            "ru" => "ru-RU",
            "sv" => "sv-SE",
            "tr" => "tr-TR",
            "uk" => "uk-UA",
            "zh" => "zh-CN",
            "ar" => "ar-SA",
            "cs" => "cs-CZ",
            "da" => "da-DK",
            "el" => "el-GR",
            "fi" => "fi-FI",
            "he" => "he-IL",
            "hi" => "hi-IN",
            "hu" => "hu-HU",
            "id" => "id-ID",
            "ms" => "ms-MY",
            "nb" => "nb-NO",
            "sk" => "sk-SK",
            "th" => "th-TH",
            "vi" => "vi-VN",
            "en" => "en-US",
            _ => "en-US"
        };
    }

    private static string GetDefaultSampleText(string voiceName)
    {
        // "en-US-GuyNeural" yields "Guy". A name without hyphens, such as "Jenny", is used whole.
        var name = voiceName.Split('-').LastOrDefault()?.Replace("Neural", "") ?? "voice";
        return $"Hi, I'm {name}. This is how I sound. How do you like my voice?";
    }

    private async Task<ToolResult> SetVoiceAsync(string? voiceName, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(voiceName))
        {
            return ToolResult.Failure("Voice name is required. Example: voiceName='en-US-GuyNeural'");
        }

        // Unlike preview and list, this path has no try/catch, so provider exceptions propagate to
        // the caller of ExecuteAsync.
        var resolvedVoiceName = await ResolveVoiceNameAsync(voiceName, ct);
        if (resolvedVoiceName == null)
        {
            var suggestions = (await _textToSpeech.GetAvailableVoicesAsync("en-US", ct))
                .Where(v => v.Gender == VoiceGender.Female)
                .Take(5)
                .Select(v => v.ShortName.Split('-').Last().Replace("Neural", ""));
            var suggestionText = string.Join(", ", suggestions);
            return ToolResult.Failure($"Voice '{voiceName}' not found. Available female voices include: {suggestionText}. Use action='list' to see all.");
        }

        // The engine is switched before the callback runs, so the callback already sees the new
        // voice in effect.
        _textToSpeech.SetVoice(resolvedVoiceName);
        _onVoiceChanged?.Invoke(resolvedVoiceName);
        return ToolResult.Success($"Voice changed to: {resolvedVoiceName}. This takes effect immediately.");
    }
}

/// <summary>
/// Parameters for the voice tool.
/// </summary>
public sealed class VoiceParameters
{
    /// <summary>
    /// The action to perform.
    /// </summary>
    [JsonPropertyName("action")]
    [Description("Action to perform: 'list' (show voices), 'preview' (hear sample), 'set' (change voice), 'current' (show current)")]
    public string? Action { get; set; }

    /// <summary>
    /// The voice name to set or preview.
    /// </summary>
    [JsonPropertyName("voiceName")]
    [Description("Voice name for 'set' or 'preview' actions, e.g. 'en-US-JennyNeural' or just 'Jenny'")]
    public string? VoiceName { get; set; }

    /// <summary>
    /// Filter voices by locale.
    /// </summary>
    [JsonPropertyName("locale")]
    [Description("Filter voices by locale for 'list' action, e.g. 'en-US', 'en-GB'. Defaults to 'en-US'")]
    public string? Locale { get; set; }

    /// <summary>
    /// Filter voices by gender.
    /// </summary>
    [JsonPropertyName("gender")]
    [Description("Filter voices by gender for 'list' action: 'male', 'female', 'm', or 'f'")]
    public string? Gender { get; set; }

    /// <summary>
    /// Custom sample text for preview.
    /// </summary>
    [JsonPropertyName("sampleText")]
    [Description("Custom text to speak for 'preview' action. Uses default greeting if not provided")]
    public string? SampleText { get; set; }
}
