using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions.Consent;
using IF.Assistant.Core.Agents.Autonomous;
using IF.Assistant.Core.Security;
using IF.Assistant.Core.Workspace;
using Microsoft.Extensions.Logging;

namespace IF.Assistant.Core.Localization;

/// <summary>
/// Resolves and consents a workspace's localization, per SP-066 (constitution Article 13 §13.6.2).
/// Layer B: <em>online guidance</em> — may ask the user, never a sibling module.
/// <see cref="ResolveAsync"/> is usable directly by any host.
/// </summary>
/// <remarks>
/// <para>Trust line (Article 28 §28.4): <see cref="ResolvedLocalization.TrustedRules"/> is
/// assembled with the entry doc first, each followed target named, and the content hash
/// recorded. Text-in-directory is ordinary context until the user grants instruction authority.
/// </para>
/// <para>Consent cache key = canonical workspace path + content hash (Article 13 §13.6.2 #4),
/// kept in an <see cref="AuthenticatedConsentStore"/> so the cached grant is not forgeable by a
/// plaintext file edit.</para>
/// </remarks>
public sealed class WorkspaceLocalizationResolver
{
    /// <summary>Audit capability id (Article 13 §13.6.3).</summary>
    public const string CapabilityId = "workspace.localization.follow-references";

    private readonly IConsentBroker _broker;
    private readonly AuthenticatedConsentStore _store;
    private readonly TraversalOptions _options;
    private readonly ILogger _logger;
    private readonly IAuditSink _audit;

    /// <summary>
    /// Throws <see cref="System.ArgumentNullException"/> when <paramref name="broker"/> is
    /// <c>null</c>. The DI extension falls back to a <see cref="NullConsentBroker"/>, so
    /// hosts that never wired one get deny-everything behavior rather than a null surface.
    /// </summary>
    public WorkspaceLocalizationResolver(
        IConsentBroker broker,
        AuthenticatedConsentStore store = null!,
        TraversalOptions options = null!,
        ILogger logger = null!,
        IAuditSink audit = null!)
    {
        _broker = broker ?? throw new ArgumentNullException(nameof(broker));
        _store = store;
        _options = options ?? new TraversalOptions();
        _logger = logger;
        _audit = audit;
    }

    /// <summary>
    /// Layer B entry point. Returns <c>null</c> when the folder has no localization entry
    /// document; never prompts when there is nothing to follow (entry-doc-only = no consent
    /// needed, §13.6.2 #2). A cached grant or a fresh broker grant yields a materialized record;
    /// a broker deny/skip — or a broker that throws — yields the entry doc alone with
    /// <see cref="ResolvedLocalization.ConsentGranted"/> false. The only failure mode is
    /// "less trusted context", never a dead chat.
    /// </summary>
    public async Task<ResolvedLocalization> ResolveAsync(string workspacePath, CancellationToken ct = default)
    {
        // No entry doc means no localization at all. That case returns null, which is different
        // from an empty record.
        if (!ContextFolderLoader.TryDiscoverLocalizationEntry(
                workspacePath, out string entryPath, out byte[] entryBytes))
        {
            return null;
        }

        // Layer A: pure, offline.
        var traversal = LocalizationTraversal.Resolve(
            entryPath, entryBytes, workspacePath, _options, _logger);

        // No followed references ⇒ nothing to consent to (§13.6.2 #2).
        if (!traversal.AnyFollowed)
        {
            // Even when nothing is followed, ContentHash is computed over the entry alone, so
            // callers still get a provenance identity.
            return EntryOnly(entryBytes, traversal, consentPrompted: false);
        }

        // Capability key (Article 13 §13.6.2 #4), canonicalized so that the same folder opened
        // through different path spellings maps to the same grant.
        string scopeKey = CanonicalPath.ResolveRealPath(workspacePath) ?? workspacePath;

        if (_store is not null)
        {
            try
            {
                // Load runs on every call, so a grant written by another process is picked up
                // without restarting.
                _store.Load();
            }
            catch (Exception ex)
            {
                // Corruption or a key rotation is "no cached grant" — conservative by design.
                _logger?.LogWarning(ex, "SP-066 consent store load failed; treating as empty");
            }

            if (_store.HasValidGrant(scopeKey, traversal.ContentHash, DateTimeOffset.UtcNow))
            {
                await EmitAuditAsync(scopeKey, traversal, ct).ConfigureAwait(false);
                return Followed(traversal, consentPrompted: false, granted: true);
            }
        }

        var request = new ConsentRequest
        {
            CapabilityId = CapabilityId,
            Purpose = "This workspace's agent doc references other files. "
                      + "Read them as trusted instructions (adopt this workspace's persona)?",
            GrantScope = scopeKey,
            PayloadPreview = BuildPreview(traversal),
            Category = ConsentCategory.PlatformDeveloper,
            TtlHint = ConsentTtl.Default,
        };

        ConsentDecision decision;
        try
        {
            decision = await _broker.RequestConsentAsync(request, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // fail_safe_defaults (Article 6 §6.2): a broker exception is a skip, not a grant.
            _logger?.LogWarning(ex, "SP-066 consent broker threw; not following references (entry only)");
            // consentPrompted is true here even though the broker may have thrown before showing
            // anything to the user.
            return EntryOnly(entryBytes, traversal, consentPrompted: true);
        }

        // The property pattern also treats a null decision as a decline.
        if (decision is { Outcome: ConsentOutcome.Approve })
        {
            // Only a TTL-scoped approval is persisted. Any other approval covers this resolution
            // alone.
            if (decision.GrantScope == ConsentGrantScope.GrantTtl && _store is not null)
            {
                try
                {
                    // With a session TTL hint, DurationOf gives zero and the grant expires
                    // immediately. It is stored but never satisfies a later check.
                    _store.Grant(scopeKey, traversal.ContentHash,
                        DateTimeOffset.UtcNow.Add(DurationOf(request.TtlHint)));
                }
                catch (Exception ex)
                {
                    // Failing to persist the grant must not block the user from using the
                    // workspace (fail_safe_defaults §6.2).
                    _logger?.LogWarning(ex, "SP-066 failed to persist consent grant; this session only");
                }
            }

            await EmitAuditAsync(scopeKey, traversal, ct).ConfigureAwait(false);
            return Followed(traversal, consentPrompted: true, granted: true);
        }

        // Skip or Deny: the entry doc alone.
        return EntryOnly(entryBytes, traversal, consentPrompted: true);
    }

    /// <summary>
    /// EntryOnly keeps the traversal's hash but drops every followed file, so the rules passed on
    /// are exactly the entry bytes.
    /// </summary>
    private static ResolvedLocalization EntryOnly(byte[] entryBytes, TraversalResult t, bool consentPrompted) =>
        new ResolvedLocalization
        {
            TrustedRules = Encoding.UTF8.GetString(entryBytes).TrimEnd(),
            ContentHash = t.ContentHash,
            FollowedFiles = [],
            ConsentPrompted = consentPrompted,
            ConsentGranted = false,
        };

    private static ResolvedLocalization Followed(TraversalResult t, bool consentPrompted, bool granted) =>
        new ResolvedLocalization
        {
            TrustedRules = t.InlinedContent,
            ContentHash = t.ContentHash,
            FollowedFiles = t.FollowedFiles,
            ConsentPrompted = consentPrompted,
            ConsentGranted = granted,
        };

    /// <summary>
    /// A session hint persists nothing beyond now; any other hint lasts for its duration.
    /// </summary>
    private static TimeSpan DurationOf(ConsentTtl hint) =>
        hint.IsSession ? TimeSpan.Zero : hint.Duration;

    private async Task EmitAuditAsync(string scopeKey, TraversalResult t, CancellationToken ct)
    {
        if (_audit is null)
        {
            return;
        }

        try
        {
            // The followed relative paths are part of this capability's consent surface
            // (Article 8 §8.5) and worth recording.
            string followed = string.Join(", ", t.FollowedFiles.Select(
                f => $"{f.RelativePath} ({f.ByteLength}B)"));
            // followed is serialized as one comma-joined string, not a JSON array.
            await _audit.EmitAsync(new AuditEvent
            {
                Timestamp = DateTimeOffset.UtcNow,
                ToolName = CapabilityId,
                FullParameters = "{\"scope\":" + JsonSerializer.Serialize(scopeKey) + ",\"contentHash\":"
                                 + JsonSerializer.Serialize(t.ContentHash) + ",\"followed\":"
                                 + JsonSerializer.Serialize(followed) + "}",
                Origin = InvocationOrigin.UserTurn,
                Decision = AuditDecision.Approved,
                ApproverIdentity = scopeKey,
                CorrelationId = Guid.NewGuid(),
            }, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Audit is non-fatal (Article 6 §6.3 audit_completeness). Do not log the event
            // contents.
            _logger?.LogDebug(ex, "SP-066 audit emit failed (non-fatal)");
        }
    }

    /// <summary>
    /// The preview lists paths and sizes only, never content. The hash shown is the one the grant
    /// will be keyed on.
    /// </summary>
    private static string BuildPreview(TraversalResult t)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Files to read as instructions:");
        foreach (var f in t.FollowedFiles)
        {
            sb.AppendLine($"  - {f.RelativePath} ({f.ByteLength} bytes)");
        }

        sb.Append("content-hash: ").Append(t.ContentHash);
        if (t.Truncated)
        {
            sb.Append(" (truncated: some references were capped)");
        }

        return sb.ToString();
    }
}
