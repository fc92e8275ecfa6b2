using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Memory;
using IF.AI.Assistant.Abstractions.Speech;
using IF.AI.Assistant.Core.Language;
using IF.AI.Assistant.Core.Memory;
using IF.AI.Assistant.Core.Speech;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Polyfills;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Voice tool for listing, previewing, and changing TTS voices.
    /// Supports auto-detection of user's preferred voice based on language/region.
    /// </summary>
    /// <remarks>
    /// Voice selection (listing, previewing and changing the voice) is a client feature, so it is
    /// gated on <see cref="IVoiceSelectableTextToSpeech"/> rather than <see cref="ITextToSpeech"/>.
    /// When the injected <see cref="ITextToSpeech"/> is wired but does not implement the selectable
    /// interface, the tool withdraws those actions with an explanatory message instead of operating
    /// on a voice member it does not have.
    /// </remarks>
    [ExecuteWhileSpeaking]
    public sealed class VoiceTool : ITool
    {
        /// <summary>
        /// Message returned when the voice is chosen by the speech service rather than the app.
        /// </summary>
        /// <remarks>
        /// Public so that adopters can assert on it, and so the same wording is used wherever the
        /// voice cannot be controlled.
        /// </remarks>
        public const string ServerResolvedMessage =
            "The voice for this app is chosen by the server. It cannot be read, listed, previewed or changed from here.";

        /// <summary>
        /// Bound on a single attempt to fetch the voice list.
        /// </summary>
        /// <remarks>
        /// Internal and mutable so that tests can shorten it when exercising a speech service that
        /// never answers.
        /// </remarks>
        internal static TimeSpan VoiceListTimeout = TimeSpan.FromSeconds(10);

        private const string SelectableDescription =
            "List available voices, preview them, or change the current voice. Actions: 'list' to show available voices, 'preview' to hear a voice sample, 'set' to change voice, 'current' to show current voice. Always include the results in your response.";

        private const string ServerResolvedDescription =
            "Reports how the assistant's voice is chosen. In this app the server chooses the voice; it cannot be listed, previewed or changed.";

        /// <summary>
        /// How long the unfiltered voice list is reused before it is fetched again.
        /// </summary>
        private static readonly TimeSpan AllVoicesCacheDuration = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Bound on a single preview, <b>including its wait for the arbiter</b>, so a long reply
        /// cannot hold a preview open indefinitely. Internal and mutable for the same reason as
        /// <see cref="VoiceListTimeout"/>.
        /// </summary>
        internal static TimeSpan PreviewTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The voice-selection member names that 3.8.0 removed from <see cref="ITextToSpeech"/>.
        /// </summary>
        /// <remarks>
        /// This is the list the startup warning checks for.
        /// </remarks>
        private static readonly string[] MovedVoiceMembers =
        {
            nameof(IVoiceSelectableTextToSpeech.CurrentVoice),
            nameof(IVoiceSelectableTextToSpeech.SetVoice),
            nameof(IVoiceSelectableTextToSpeech.SpeakWithVoiceAsync),
            nameof(IVoiceSelectableTextToSpeech.GetAvailableVoicesAsync),
        };

        /// <summary>
        /// Recognises anything that already looks like an IETF locale tag, so it can be passed
        /// through untouched. Without this, an unmapped tag such as <c>fil-PH</c> would fall
        /// through to the English default and the preview would play in the wrong language.
        /// </summary>
        private static readonly Regex LocaleTagPattern = new Regex(
            @"^[a-z]{2,3}(-[a-z0-9]{2,8}){1,3}$",
            RegexOptions.CultureInvariant | RegexOptions.Compiled);

        private readonly ITextToSpeech _textToSpeech;
        private readonly IVoiceSelectableTextToSpeech _selectable;
        private readonly IUserMemory _userMemory;
        private readonly Action<string> _onVoiceChanged;
        private readonly ILogger<VoiceTool> _logger;
        private readonly ISpeechArbiter _speechArbiter;

        /// <summary>
        /// The voice-mutating flows this tool drives: previewing and changing the voice.
        /// </summary>
        /// <remarks>
        /// <b>Non-reentrant preview gate.</b> A second preview that arrives while one is running does
        /// not wait: it says the preview did not happen rather than swapping the engine's selected
        /// voice out from under the playback already in progress.
        /// </remarks>
        private readonly SemaphoreSlim _previewGate;

        /// <summary>
        /// Guards the most recent (unfiltered) voice list returned by the speech service.
        /// </summary>
        /// <remarks>
        /// Used by <see cref="ResolveVoiceNameAsync"/> so friendly names and partial matches work
        /// without forcing a service round trip per <c>preview</c> or <c>set</c> call. The cache is
        /// filled the first time a resolution is attempted and expires at
        /// <see cref="_cachedAllVoicesExpiresAtUtc"/>.
        /// </remarks>
        private readonly object _allVoicesCacheLock;

        private IReadOnlyList<VoiceInfo>? _cachedAllVoices;

        private DateTime _cachedAllVoicesExpiresAtUtc;

        /// <summary>
        /// Creates a new voice tool without user memory.
        /// </summary>
        /// <param name="textToSpeech">The TTS service; expected to implement
        /// <see cref="IVoiceSelectableTextToSpeech"/> if voice selection is wanted.</param>
        /// <param name="onVoiceChanged">Optional callback invoked with the new voice name on every successful
        /// <c>set</c>. Wire this up to <see cref="IUserMemory.SetVoice"/> so the choice persists across sessions.</param>
        /// <param name="logger">Optional logger.</param>
        /// <param name="speechArbiter">
        /// Waited on before a voice preview so the preview does not interrupt a reply that is
        /// still playing.
        /// </param>
        public VoiceTool(ITextToSpeech textToSpeech, Action<string>? onVoiceChanged = null, ILogger<VoiceTool>? logger = null, ISpeechArbiter? speechArbiter = null)
            : this(textToSpeech, new NullUserMemory(), onVoiceChanged, logger, speechArbiter)
        {
        }

        /// <summary>
        /// Creates a new voice tool that resolves "auto" / missing voices from user profile preferred language.
        /// </summary>
        /// <param name="textToSpeech">The TTS service; expected to implement
        /// <see cref="IVoiceSelectableTextToSpeech"/> if voice selection is wanted.</param>
        /// <param name="userMemory">User memory used to pick a voice locale when one isn't specified.</param>
        /// <param name="onVoiceChanged">Optional callback invoked with the new voice name on every successful
        /// <c>set</c>. Wire this up to <see cref="IUserMemory.SetVoice"/> so the choice persists across sessions.</param>
        /// <param name="logger">Optional logger.</param>
        /// <param name="speechArbiter">
        /// Waited on before a voice preview so the preview does not interrupt a reply that is
        /// still playing.
        /// </param>
        public VoiceTool(
            ITextToSpeech textToSpeech,
            IUserMemory userMemory,
            Action<string>? onVoiceChanged = null,
            ILogger<VoiceTool>? logger = null,
            ISpeechArbiter? speechArbiter = null)
        {
            _textToSpeech = textToSpeech;
            // A null result means the engine does not offer voice selection. Every later branch
            // uses this to choose between the server-resolved path and the selectable path.
            _selectable = textToSpeech as IVoiceSelectableTextToSpeech;
            _userMemory = userMemory ?? new NullUserMemory();
            _onVoiceChanged = onVoiceChanged;
            _logger = logger ?? NullLogger<VoiceTool>.Instance;
            _speechArbiter = speechArbiter ?? SpeechArbiter.Null;
            _previewGate = new SemaphoreSlim(1, 1);
            _allVoicesCacheLock = new object();

            // Runs once, at construction, so the warning is logged once per tool instance.
            WarnIfVoiceMembersAreStranded(textToSpeech, _selectable, _logger);
        }

        /// <summary>
        /// Warns when a TTS type still declares the voice-selection members on its own but does not
        /// declare <see cref="IVoiceSelectableTextToSpeech"/>.
        /// </summary>
        /// <remarks>
        /// Since 3.8.0 <see cref="IVoiceSelectableTextToSpeech"/> is the contract the tool requires,
        /// so a type built against 3.7.x that still declares <c>CurrentVoice</c> and friends is treated
        /// as server-resolved, and <see cref="ITool.Description"/> stops offering voice management.
        /// The check is by simple name, so the warning names the members that matched.
        /// </remarks>
        private static void WarnIfVoiceMembersAreStranded(ITextToSpeech? textToSpeech, IVoiceSelectableTextToSpeech? selectable, ILogger logger)
        {
            // Nothing to warn about when there is no engine, or when the engine already offers
            // voice selection.
            if (textToSpeech == null || selectable != null)
            {
                return;
            }

            var type = textToSpeech.GetType();
            // Without DeclaredOnly, GetMember also finds public members inherited from base types.
            // Any match counts, whatever its signature.
            var stranded = MovedVoiceMembers
                .Where(name => type.GetMember(name, BindingFlags.Public | BindingFlags.Instance).Length > 0)
                .ToArray();

            if (stranded.Length == 0)
            {
                return;
            }

            logger.LogWarning(
                "{TtsType} has {VoiceMembers} but does not declare {Interface}, so voice selection is unavailable: " +
                "since 3.8.0 these members are no longer part of ITextToSpeech, and the Voice tool reports that the server chooses " +
                "the voice. If the user chooses the voice, declare that interface on that type. If the server chooses it, delete those members.",
                type.FullName,
                string.Join(", ", stranded),
                nameof(IVoiceSelectableTextToSpeech));
        }

        /// <inheritdoc />
        public string Name => "Voice";

        /// <inheritdoc />
        public string Description => _textToSpeech != null && _selectable == null
            ? ServerResolvedDescription
            : SelectableDescription;

        /// <inheritdoc />
        public Type ParameterType => typeof(VoiceParameters);

        /// <inheritdoc />
        public async Task<ToolResult> ExecuteAsync(object? parameters, CancellationToken cancellationToken = default)
        {
            // A null engine means voice mode is off. This is reported as a success, not a failure,
            // and is checked before the selectable check below.
            if (_textToSpeech == null)
            {
                return ToolResult.Success("Voice mode is not enabled. Start with --voice flag to use voice features.");
            }

            // Null or foreign parameters fall back to defaults, and a missing action means
            // "current". Actions are matched case-insensitively through ToLowerInvariant.
            var p = parameters as VoiceParameters ?? new VoiceParameters();
            var action = p.Action?.ToLowerInvariant() ?? "current";

            // This path also covers an engine that declares the voice members without the
            // interface, so it never touches those members.
            if (_selectable == null)
            {
                // Branches on the requested action rather than returning one outcome for all of them:
                // reading the voice situation succeeds, while trying to change or preview it fails.
                return action switch
                {
                    "list" => ToolResult.Success(ServerResolvedMessage),
                    "current" => ToolResult.Success(ServerResolvedMessage),

                    // A failure rather than a success, so a caller checking the outcome does not
                    // take a voice change that never happened for a completed one.
                    "set" or "change" => ToolResult.Failure(ServerResolvedMessage),

                    "preview" or "try" or "sample" => ToolResult.Failure(ServerResolvedMessage),

                    _ => ToolResult.Failure($"Unknown action '{action}'. Use 'list', 'preview', 'set', or 'current'."),
                };
            }

            // From here on, _selectable is non-null, which is why the helpers use the
            // null-forgiving operator.
            return action switch
            {
                "list" => await ListVoicesAsync(p.Locale, p.Gender, cancellationToken),
                "preview" or "sample" or "try" => await PreviewVoiceAsync(p.VoiceName, p.SampleText, cancellationToken),
                "change" or "set" => await SetVoiceAsync(p.VoiceName, cancellationToken),
                "current" => ToolResult.Success($"Current voice: {_selectable.CurrentVoice}"),
                _ => ToolResult.Failure($"Unknown action '{action}'. Use 'list', 'preview', 'set', or 'current'."),
            };
        }

        private async Task<ToolResult> ListVoicesAsync(string? locale, string? gender, CancellationToken ct)
        {
            try
            {
                // Read before the fetch so the "Current" line and the [CURRENT] marker both
                // reflect the voice as it was when the call started.
                var currentVoice = _selectable!.CurrentVoice;

                var voices = await GetAvailableVoicesBoundedAsync(locale, ct);

                // Filter by gender if specified
                var filtered = voices;
                if (!string.IsNullOrEmpty(gender))
                {
                    var genderEnum = gender.ToLowerInvariant() switch
                    {
                        "male" or "m" => VoiceGender.Male,
                        "female" or "f" => VoiceGender.Female,
                        _ => VoiceGender.Unknown
                    };
                    if (genderEnum != VoiceGender.Unknown)
                    {
                        filtered = filtered.Where(v => v.Gender == genderEnum).ToList();
                    }
                }

                // If no locale was specified explicitly, filter to the locale of the
                // user's preferred language.
                if (string.IsNullOrEmpty(locale))
                {
                    // The fetched voices are passed in, so a language outside the table can still
                    // borrow a locale that this engine actually offers.
                    var defaultLocale = MapLanguageToSpeechLocale(_userMemory.Profile.PreferredLanguage, voices);
                    // For example, a profile language of "pt" gives "pt-BR", and only voices whose
                    // Locale starts with "pt-BR" remain. This applies only when the caller gave no
                    // locale, and the gender filter above has already been applied.
                    filtered = filtered.Where(v => v.Locale.StartsWith(defaultLocale)).ToList();
                }

                if (!filtered.Any())
                {
                    return ToolResult.Success("No voices found matching the criteria.");
                }

                var byGender = filtered.GroupBy(v => v.Gender);
                var lines = new List<string>();
                lines.Add($"Available voices ({filtered.Count} total):");
                lines.Add($"Current: {currentVoice}");
                lines.Add("");

                // Groups are ordered by the VoiceGender enum's underlying values, not
                // alphabetically by name.
                foreach (var genderGroup in byGender.OrderBy(g => g.Key))
                {
                    lines.Add($"== {genderGroup.Key} ==");
                    // Each gender shows at most 10 voices. With 14 female voices, 10 are listed
                    // and the overflow line reads "... and 4 more".
                    foreach (var voice in genderGroup.Take(10)) // Limit to 10 per gender to avoid overwhelming
                    {
                        var currentMarker = voice.ShortName == currentVoice ? " [CURRENT]" : "";
                        // Shows at most three styles. A voice with five styles gets the first
                        // three followed by "...".
                        var styles = voice.Styles.Any() ? $" [styles: {string.Join(", ", voice.Styles.Take(3))}{(voice.Styles.Count > 3 ? "..." : "")}]" : "";
                        lines.Add($"  {voice.ShortName} ({voice.LocalName}){currentMarker}{styles}");
                    }

                    if (genderGroup.Count() > 10)
                    {
                        lines.Add($"  ... and {genderGroup.Count() - 10} more");
                    }
                }

                lines.Add("");
                lines.Add("To preview a voice: action='preview', voiceName='en-US-JennyNeural'");
                lines.Add("To change voice: action='set', voiceName='en-US-GuyNeural'");

                return ToolResult.Success(string.Join("\n", lines));
            }
            catch (Exception ex)
            {
                // Only the locale's length is logged, not its text.
                _logger.LogWarning(ex, "Voice tool failed to list voices (locale length={LocaleLength})", locale?.Length ?? 0);
                return ToolResult.Failure($"Failed to list voices: {ex.Message}");
            }
        }

        /// <summary>
        /// Fetches the available voices within <see cref="VoiceListTimeout"/>.
        /// </summary>
        /// <remarks>
        /// The deadline is linked to the caller's token, so a cancellation that did <b>not</b> come
        /// from the deadline still reaches the caller instead of being reported as a timeout.
        /// </remarks>
        private async Task<IReadOnlyList<VoiceInfo>> GetAvailableVoicesBoundedAsync(string? locale, CancellationToken ct)
        {
            // The linked source cancels when either the caller's token or the deadline fires.
            // Disposing it at the end of the method also disposes the pending CancelAfter timer.
            using var attemptCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Read on every call, so a test that lowers VoiceListTimeout affects the next fetch
            // without building a new tool.
            attemptCts.CancelAfter(VoiceListTimeout);

            try
            {
                return await _selectable!.GetAvailableVoicesAsync(locale, attemptCts.Token);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                throw new TimeoutException("Fetching the voice list timed out. The speech service may be temporarily unavailable.");
            }
        }

        /// <summary>
        /// Returns the unfiltered voice list, hitting the speech service only when the cached copy is
        /// missing or stale.
        /// </summary>
        /// <remarks>
        /// Used by <see cref="ResolveVoiceNameAsync"/> so that <c>preview</c> and <c>set</c> can match
        /// friendly names and partial strings without re-fetching the service on every call.
        /// </remarks>
        private async Task<IReadOnlyList<VoiceInfo>> GetAllVoicesCachedAsync(CancellationToken ct)
        {
            lock (_allVoicesCacheLock)
            {
                // The expiry is checked under the same lock that writes it, so a reader never sees
                // a new list paired with an old expiry, or the reverse.
                if (_cachedAllVoices != null && _cachedAllVoicesExpiresAtUtc > DateTime.UtcNow)
                {
                    return _cachedAllVoices;
                }
            }

            // The fetch runs outside the lock because an await cannot sit inside a lock block. Two
            // callers that both find the cache stale may both fetch, and the later write simply
            // replaces the earlier one. A failed or timed-out fetch throws before the cache is
            // touched, so the previous entry, even if stale, stays as it was.
            var voices = await GetAvailableVoicesBoundedAsync(locale: null, ct);

            lock (_allVoicesCacheLock)
            {
                _cachedAllVoices = voices;
                // The expiry is stamped after the fetch completes. A fetch that took 8 seconds
                // still gets the full five minutes from when it returned.
                _cachedAllVoicesExpiresAtUtc = DateTime.UtcNow + AllVoicesCacheDuration;
            }

            return voices;
        }

        private async Task<ToolResult> PreviewVoiceAsync(string? voiceName, string? sampleText, CancellationToken ct)
        {
            // An empty name fails before the gate is taken, so a malformed request never blocks a
            // real preview.
            if (string.IsNullOrEmpty(voiceName))
            {
                return ToolResult.Failure("Voice name is required for preview. Example: voiceName='en-US-JennyNeural' or voiceName='Jenny'");
            }

            var gateAcquired = false;

            try
            {
                // Non-blocking: a second preview fails at once instead of queueing behind the first.
                gateAcquired = await _previewGate.WaitAsync(0, ct).ConfigureAwait(false);
                // A zero timeout means this returns false at once when another preview holds the
                // gate. There is no queue of previews waiting to swap the voice in turn.
                if (!gateAcquired)
                {
                    return ToolResult.Failure(
                        "Another voice preview is already in progress. Try again in a moment.");
                }

                // Try to find the voice by name, trying different styles/genders.
                var resolvedVoiceName = await ResolveVoiceNameAsync(voiceName, ct);

                // A miss triggers a second, uncached fetch limited to en-US, purely to suggest
                // names. If that fetch fails, the outer catch reports it as a preview failure.
                if (resolvedVoiceName == null)
                {
                    // If exact voice not found, list available female voices
                    var availableVoices = await GetAvailableVoicesBoundedAsync(locale: "en-US", ct);

                    // Get a few example female voices
                    var examples = availableVoices
                        .Where(v => v.Gender == VoiceGender.Female)
                        .Take(5)
                        .Select(v => v.ShortName.Split('-').Last().Replace("Neural", ""));

                    // Suggestions are bare names such as "Jenny", which resolve through the
                    // substring step in ResolveVoiceNameAsync.
                    return ToolResult.Failure($"Voice '{voiceName}' not found. Try: {string.Join(", ", examples)}");
                }

                var textToSpeak = string.IsNullOrEmpty(sampleText)
                    ? GetDefaultSampleText(resolvedVoiceName)
                    : sampleText;

                // One deadline bounds both the wait for the reply and the preview playback.
                using var deadlineCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // A single 15-second budget covers both the arbiter wait and playback. If the
                // reply takes 12 seconds to finish, the preview has about 3 seconds left to speak.
                deadlineCts.CancelAfter(PreviewTimeout);
                var deadlineToken = deadlineCts.Token;

                // Wait for any in-flight reply to fully complete before playing the preview, so the
                // preview neither clips the reply nor changes the voice mid-utterance.
                try
                {
                    // The arbiter defaults to SpeechArbiter.Null when none is injected, so this
                    // wait is always made.
                    await _speechArbiter.WaitUntilReplyIdleAsync(deadlineToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    // Only the preview deadline fired: overrunning it would let a long reply hold a
                    // preview open indefinitely.
                    _logger.LogWarning(
                        "Voice tool preview did not play because the assistant was still speaking (voice name length={VoiceNameLength})",
                        resolvedVoiceName.Length);
                    // Returned as a failure so the model does not tell the user a preview played
                    // when it did not.
                    return ToolResult.Failure(
                        $"The assistant is still speaking, so the preview of '{resolvedVoiceName}' did not play (it would have interrupted the reply). " +
                        "Try again once the assistant has finished speaking.");
                }

                try
                {
                    // The same deadline token is passed here, so time already spent waiting on the
                    // arbiter is not given back to playback.
                    await _selectable!.SpeakWithVoiceAsync(textToSpeak, resolvedVoiceName, deadlineToken);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    _logger.LogWarning("Voice tool preview timed out (voice name length={VoiceNameLength})", resolvedVoiceName.Length);
                    return ToolResult.Failure($"Preview of '{resolvedVoiceName}' timed out. The voice may be temporarily unavailable. Try action='set' to switch directly.");
                }

                return ToolResult.Success($"Previewed voice: {resolvedVoiceName}. To use this voice permanently, use action='set' with voiceName='{resolvedVoiceName}'.");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Voice tool failed to preview voice (voice name length={VoiceNameLength})", voiceName?.Length ?? 0);
                return ToolResult.Failure($"Failed to preview voice '{voiceName}': {ex.Message}");
            }
            finally
            {
                // Release only when WaitAsync returned true. The semaphore has a maximum count of
                // 1, so releasing after a rejected or cancelled wait would throw
                // SemaphoreFullException or let two previews run together.
                if (gateAcquired)
                {
                    _previewGate.Release();
                }
            }
        }

        /// <summary>
        /// Resolves a possibly-fuzzy user input (friendly name, partial match, or exact voice ID)
        /// to a canonical voice ID using the cached voice list. Returns <c>null</c> on no match.
        /// </summary>
        private async Task<string?> ResolveVoiceNameAsync(string input, CancellationToken ct)
        {
            // Matching runs in order of strictness, so an exact ShortName always wins over a
            // substring hit in another voice. Within each step, the first voice in service order
            // wins.
            var voices = await GetAllVoicesCachedAsync(ct);

            // 1. Exact ShortName match (case-insensitive).
            var match = voices.FirstOrDefault(v => string.Equals(v.ShortName, input, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match.ShortName;
            }

            // 2. Exact LocalName match.
            match = voices.FirstOrDefault(v => string.Equals(v.LocalName, input, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match.ShortName;
            }

            // 3. ShortName contains input as a case-insensitive substring (e.g. "Jenny" -> "en-US-JennyNeural").
            match = voices.FirstOrDefault(v => v.ShortName.Contains(input, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match.ShortName;
            }

            // 4. LocalName contains input (less common but harmless: catches "Jenny Neural" etc.).
            match = voices.FirstOrDefault(v => v.LocalName?.Contains(input, StringComparison.OrdinalIgnoreCase) == true);
            // LocalName may be null here, and the == true comparison treats a null LocalName as no
            // match.
            return match?.ShortName;
        }

        /// <summary>
        /// Maps user's preferred language (ISO 639-1) to Azure Speech locale.
        /// </summary>
        /// <remarks>
        /// When <paramref name="language"/> already looks like an IETF locale tag (e.g. <c>fil-PH</c>,
        /// <c>en-GB</c>, <c>pt-BR</c>), the input is passed through with its region upper-cased rather
        /// than being routed through the two-letter table.
        /// </remarks>
        /// <param name="language">ISO 639-1 language code (<c>"en"</c>, <c>"es"</c>, ...) OR an
        /// IETF locale tag (<c>"en-US"</c>, <c>"fil-PH"</c>, ...).</param>
        /// <returns>Best-match Azure locale tag, defaulting to <c>"en-US"</c>.</returns>
        public static string MapLanguageToSpeechLocale(string? language)
            => MapLanguageToSpeechLocale(language, null);

        /// <summary>
        /// Resolves a user-preferred language (ISO 639-1 two-letter code or IETF locale tag) to a
        /// canonical locale the TTS engine accepts. Inputs outside the two-letter table are resolved
        /// through <see cref="Language.LanguagePreference"/>, and when that language is not in the
        /// table either, the first engine-advertised voice of that language supplies the locale.
        /// IETF tags and codes in the table never consult that resolution.
        /// </summary>
        /// <param name="language">ISO 639-1 language code (<c>"en"</c>, <c>"es"</c>, ...) OR an
        /// IETF locale tag (<c>"en-US"</c>, <c>"fil-PH"</c>, ...).</param>
        /// <param name="availableVoices">Engine-advertised voices to check against, or <c>null</c> to
        /// resolve without an engine.</param>
        public static string MapLanguageToSpeechLocale(string? language, IReadOnlyList<VoiceInfo>? availableVoices)
        {
            // Null, empty or whitespace-only preferences all default to English before any
            // lowercasing or matching.
            if (string.IsNullOrWhiteSpace(language))
            {
                return "en-US";
            }

            // Lowercased before matching because LocaleTagPattern only accepts lowercase letters.
            // "EN-us" therefore becomes "en-us", matches, and comes back as "en-US".
            var lang = language.Trim().ToLowerInvariant();

            // A stored preferred language can already be a full IETF locale tag
            // (e.g. `en-US` / `fil-PH`). Pass it through rather than treating it as a two-letter
            // code that falls through to the English default. The two-letter `"en"` input still
            // routes to `en-US` below.
            if (LocaleTagPattern.IsMatch(lang))
            {
                // For example, "fil-ph" becomes "fil-PH" and "en-latn-us" becomes "en-latn-US".
                return NormalizeRegionCase(lang);
            }

            // Fixed two-letter mappings; the engine is never consulted for them.
            var fixedLocale = TryTwoLetterCodeToLocale(lang);
            if (fixedLocale != null)
            {
                return fixedLocale;
            }

            // A native name or any other code the table does not cover ("Español", "af") is
            // resolved to a language rather than defaulting to English. When nothing better can be
            // found we keep the English default.
            if (LanguagePreference.TryResolve(language, out _, out var locale))
            {
                // A resolved code that the table covers gives the same locale a direct code would.
                // The engine's voice list is consulted only for languages outside the table.
                var resolvedLocale = TryTwoLetterCodeToLocale(locale);
                if (resolvedLocale != null)
                {
                    return resolvedLocale;
                }

                // Picks the first advertised voice whose language part matches, so the region
                // depends on the order in which the engine lists its voices.
                var matchingVoice = TryLocaleFromVoiceList(locale, availableVoices);
                if (matchingVoice != null)
                {
                    return matchingVoice;
                }
            }

            // Reached both when nothing resolves and when resolution succeeds but neither the
            // table nor the voice list has that language.
            return "en-US";
        }

        private static string? TryLocaleFromVoiceList(string isoTwoLetter, IReadOnlyList<VoiceInfo>? availableVoices)
        {
            if (availableVoices == null)
            {
                return null;
            }

            foreach (var voice in availableVoices)
            {
                var locale = voice.Locale;
                if (string.IsNullOrEmpty(locale))
                {
                    continue;
                }

                var dashIndex = locale.IndexOf('-');
                // A locale without a dash is compared whole. Otherwise only the language part is
                // compared, so "zh-CN" matches "zh".
                var code = dashIndex < 0 ? locale : locale.Substring(0, dashIndex);
                if (string.Equals(code, isoTwoLetter, StringComparison.OrdinalIgnoreCase))
                {
                    return locale;
                }
            }

            return null;
        }

        /// <summary>
        /// Two-letter to locale table. Codes that aren't in the table return <c>null</c>, and
        /// <see cref="MapLanguageToSpeechLocale(string, IReadOnlyList{VoiceInfo})"/> resolves them further.
        /// </summary>
        /// <remarks>
        /// The "right" locale for each of these is the most commonly-used region for that
        /// language in Azure's neural voice catalogue, not necessarily the most
        /// "official" locale. E.g. <c>pt -&gt; pt-BR</c> because that's where the bulk of
        /// Azure's Portuguese neural voices live.
        /// </remarks>
        private static string? TryTwoLetterCodeToLocale(string code)
        {
            switch (code)
            {
                case "bg": return "bg-BG"; // Bulgarian
                case "de": return "de-DE"; // German
                case "es": return "es-ES"; // Spanish
                case "fr": return "fr-FR"; // French
                case "it": return "it-IT"; // Italian
                case "ja": return "ja-JP"; // Japanese
                case "ko": return "ko-KR"; // Korean
                case "nl": return "nl-NL"; // Dutch
                case "pl": return "pl-PL"; // Polish
                case "pt": return "pt-BR"; // Portuguese (Brazil dominant in Azure catalogue)
                case "ro": return "ro-RO"; // Romanian
                case "ru": return "ru-RU"; // Russian
                case "sv": return "sv-SE"; // Swedish
                case "tr": return "tr-TR"; // Turkish
                case "uk": return "uk-UA"; // Ukrainian
                case "zh": return "zh-CN"; // Chinese (Simplified; Mandarin)

                case "ar": return "ar-SA"; // Arabic (Saudi Arabia - broadest neural coverage)
                case "cs": return "cs-CZ"; // Czech
                case "da": return "da-DK"; // Danish
                case "el": return "el-GR"; // Greek
                case "fi": return "fi-FI"; // Finnish
                case "he": return "he-IL"; // Hebrew
                case "hi": return "hi-IN"; // Hindi
                case "hu": return "hu-HU"; // Hungarian
                case "id": return "id-ID"; // Indonesian
                case "ms": return "ms-MY"; // Malay (Malaysia; Bahasa Melayu)
                case "nb": return "nb-NO"; // Norwegian Bokmål (Norway)
                case "sk": return "sk-SK"; // Slovak
                case "th": return "th-TH"; // Thai
                case "vi": return "vi-VN"; // Vietnamese
                case "en": return "en-US"; // English (US, most common default)
                default: return null;
            }
        }

        /// <summary>
        /// Uppercases the region/territory subtag of a locale tag while leaving every
        /// other component byte-identical. Keeps the BCP-47 spelling that Azure
        /// expects (<c>en-US</c>, <c>fil-PH</c>) even when callers pass a
        /// case-mangled form (<c>en-us</c>, <c>fil-ph</c>, <c>EN-us</c>).
        /// </summary>
        /// <remarks>
        /// With a 4-letter alpha script subtag in the middle (e.g. <c>en-latn-us</c>) the
        /// territory is the third segment; otherwise it is the second. Only a two-letter
        /// alphabetic territory is upper-cased.
        /// </remarks>
        private static string NormalizeRegionCase(string lang)
        {
            var parts = lang.Split('-');
            if (parts.Length < 2)
            {
                return lang;
            }

            // Defaults to the second segment: in "pt-br" the region is "br".
            var regionIndex = 1;
            // Script subtag: 4 ASCII letters, e.g. "latn", "cyrl".
            if (parts.Length > 2 && parts[1].Length == 4 && IsAllAsciiAlpha(parts[1]))
            {
                regionIndex = 2;
            }

            // A numeric region such as "419" or a longer variant is left lowercase. Only two ASCII
            // letters are upper-cased.
            if (regionIndex < parts.Length && parts[regionIndex].Length == 2 && IsAllAsciiAlpha(parts[regionIndex]))
            {
                // Invariant culture, so a Turkish current culture cannot turn "i" into "İ".
                parts[regionIndex] = parts[regionIndex].ToUpperInvariant();
            }

            return string.Join("-", parts);
        }

        private static bool IsAllAsciiAlpha(string value)
        {
            foreach (var c in value)
            {
                // Only lowercase a–z passes. The input was lowercased in
                // MapLanguageToSpeechLocale, and any non-ASCII letter makes the segment count as
                // not alphabetic.
                if (c is < 'a' or > 'z')
                {
                    return false;
                }
            }
            return true;
        }

        private static string GetDefaultSampleText(string voiceName)
        {
            // Extract voice name from full ID (e.g., "en-US-JennyNeural" -> "Jenny")
            var shortName = voiceName.Split('-').LastOrDefault()?.Replace("Neural", "") ?? "voice";
            return $"Hi, I'm {shortName}. This is how I sound. How do you like my voice?";
        }

        private async Task<ToolResult> SetVoiceAsync(string? voiceName, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(voiceName))
            {
                return ToolResult.Failure("Voice name is required. Example: voiceName='en-US-GuyNeural'");
            }

            try
            {
                var resolvedVoiceName = await ResolveVoiceNameAsync(voiceName, ct);

                // As with preview, the fallback suggestions come from a separate en-US fetch.
                if (resolvedVoiceName == null)
                {
                    var availableVoices = await GetAvailableVoicesBoundedAsync(locale: "en-US", ct);

                    var examples = availableVoices
                        .Where(v => v.Gender == VoiceGender.Female)
                        .Take(5)
                        .Select(v => v.ShortName.Split('-').Last().Replace("Neural", ""));

                    return ToolResult.Failure($"Voice '{voiceName}' not found. Available female voices include: {string.Join(", ", examples)}. Use action='list' to see all.");
                }

                // The engine's voice changes before the callback runs. A callback failure
                // therefore leaves the new voice active for this session.
                _selectable!.SetVoice(resolvedVoiceName);

                try
                {
                    // Invoked only after SetVoice returns. If SetVoice throws, the outer catch
                    // handles it and the callback is never called.
                    _onVoiceChanged?.Invoke(resolvedVoiceName);
                }
                catch (Exception persistEx)
                {
                    // The in-memory change succeeded but the persistence callback threw. Returning
                    // ToolResult.Success here would lie about persistence: the model reads the result
                    // back to the user as "voice changed", but the next session will load the old voice.
                    _logger.LogWarning(
                        persistEx,
                        "Voice tool changed the voice but the persistence callback failed (voice name length={VoiceNameLength})",
                        resolvedVoiceName.Length);
                    // The result is a failure even though the voice did change, so the model does
                    // not promise that the choice persists.
                    return ToolResult.Failure(
                        $"Voice changed to '{resolvedVoiceName}' for this session, but the change could not be saved " +
                        "and will not persist to the next session.");
                }

                // This success means both the engine change and the callback, if one was given,
                // completed.
                return ToolResult.Success($"Voice changed to: {resolvedVoiceName}. This takes effect immediately.");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Voice tool failed to set voice (voice name length={VoiceNameLength})", voiceName?.Length ?? 0);
                return ToolResult.Failure($"Failed to set voice '{voiceName}': {ex.Message}");
            }
        }
    }
}
