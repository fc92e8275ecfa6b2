using System;
using System.Collections.Generic;
using System.Linq;

namespace IF.AI.Assistant.Abstractions.Speech;

/// <summary>
/// Voice information for a speech synthesis voice.
/// </summary>
public sealed class VoiceInfo
{
    /// <summary>
    /// Voice short name (e.g., "en-US-JennyNeural")
    /// </summary>
    public string ShortName { get; }

    /// <summary>
    /// Display name (e.g., "Microsoft Jenny Online (Natural) - English (United States)")
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Locale (e.g., "en-US")
    /// </summary>
    public string Locale { get; }

    /// <summary>
    /// Voice gender
    /// </summary>
    public VoiceGender Gender { get; }

    /// <summary>
    /// Voice type (e.g., "Neural", "Standard")
    /// </summary>
    public string VoiceType { get; }

    /// <summary>
    /// Local display name (e.g., "Jenny")
    /// </summary>
    public string LocalName { get; }

    /// <summary>
    /// Available speaking styles
    /// </summary>
    public IReadOnlyList<string> Styles { get; }

    public VoiceInfo(
        string shortName,
        string displayName,
        string locale,
        VoiceGender gender,
        string voiceType,
        string localName = null,
        IEnumerable<string> styles = null)
    {
        // The four required strings throw ArgumentNullException when null. Only localName may stay
        // null.
        ShortName = shortName ?? throw new ArgumentNullException(nameof(shortName));
        DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
        Locale = locale ?? throw new ArgumentNullException(nameof(locale));
        Gender = gender;
        VoiceType = voiceType ?? throw new ArgumentNullException(nameof(voiceType));
        LocalName = localName;
        // Copying into a new list keeps later changes to the caller's sequence out. A null
        // sequence becomes an empty list, so Styles is never null.
        Styles = styles?.ToList().AsReadOnly() ?? (IReadOnlyList<string>)Array.Empty<string>();
    }

    /// <summary>
    /// A null LocalName falls back to DisplayName; with LocalName "Jenny" this prints
    /// "en-US-JennyNeural (Jenny)".
    /// </summary>
    public override string ToString() => $"{ShortName} ({LocalName ?? DisplayName})";
}
