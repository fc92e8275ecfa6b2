using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Localization;

/// <summary>
/// The outcome of resolving a workspace's localization, for
/// <see cref="IF.AI.Assistant.Abstractions.Workspace.WorkspaceContext.Localization"/>.
/// </summary>
/// <remarks>
/// <para><see cref="TrustedRules"/> is <strong>instruction authority granted by the human</strong>,
/// not context — the developer chooses to open the
/// folder, but the rules are attacker-influenceable, so they are hashed for provenance and only
/// followed after consent.</para>
/// </remarks>
public sealed class ResolvedLocalization
{
    /// <summary>
    /// The entry doc's bytes, plus every followed file inlined in reference order under
    /// <c>&lt;!-- followed: … --&gt;</c> markers when the references were consented to.
    /// </summary>
    public string TrustedRules { get; init; }

    /// <summary>
    /// SHA-256 over the entry doc plus all followed files: the consent cache's invalidation
    /// key and a stable provenance identity. Works-offline: derived from
    /// local files the user already has.
    /// </summary>
    public string ContentHash { get; init; } = "";

    /// <summary>
    /// The followed targets, relative to the workspace root, for the consent prompt and the
    /// header badge. Empty when only the entry doc is used — no references to follow, or
    /// consent was not granted.
    /// </summary>
    public IReadOnlyList<FollowedFile> FollowedFiles { get; init; } = [];

    /// <summary>True when at least one reference was followed (the consent-relevant case).</summary>
    public bool Followed => FollowedFiles.Count > 0;

    /// <summary>True when a consent prompt was actually put to the user this resolution.</summary>
    public bool ConsentPrompted { get; init; }

    /// <summary>
    /// True when the followed references were consented to, by a cached grant or a fresh
    /// approval; false whenever only the entry doc is returned.
    /// </summary>
    public bool ConsentGranted { get; init; }
}
