using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.Consent;
using IF.AI.Assistant.Core.Agents.Autonomous;
using IF.AI.Assistant.Core.Security;
using IF.AI.Assistant.Core.Workspace;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Localization
{
    /// <summary>
    /// Resolve the workspace's referenced files into a trusted rules block,
    /// behind a consent gate keyed to the canonical workspace root + content hash.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A stored, still-valid grant for the same scope and the same
    /// <see cref="TraversalResult.ContentHash"/> approves without asking. Otherwise the broker
    /// is asked; only an approval follows the references. A denial, any other outcome, or a
    /// broker exception leaves the entry-only fallback. Any byte change in a followed file
    /// changes the hash and therefore requires fresh consent.
    /// </para>
    /// <para>
    /// Approvals are also recorded as audit events.
    /// </para>
    /// </remarks>
    public sealed class WorkspaceLocalizationResolver
    {
        /// <summary>
        /// Capability id for the consent broker.
        /// </summary>
        public const string CapabilityId = "workspace.localization.follow-references";

        private readonly IConsentBroker _broker;
        private readonly AuthenticatedConsentStore _store;
        private readonly TraversalOptions _options;
        private readonly ILogger _logger;
        private readonly IAuditSink _audit;

        /// <param name="broker">Required. Asked whenever no valid stored grant exists; an exception fails closed to entry-only.</param>
        /// <param name="store">Optional content-hash consent grant store.</param>
        /// <param name="options">Traversal caps; defaults applied if null.</param>
        /// <param name="logger">Optional diagnostics.</param>
        /// <param name="audit">Optional audit sink; each approval emits an <see cref="AuditEvent"/>.</param>
        public WorkspaceLocalizationResolver(
            IConsentBroker broker,
            AuthenticatedConsentStore store = null,
            TraversalOptions options = null,
            ILogger logger = null,
            IAuditSink audit = null)
        {
            _broker = broker ?? throw new ArgumentNullException(nameof(broker));
            _store = store;
            _options = options ?? new TraversalOptions();
            _logger = logger;
            _audit = audit;
        }

        /// <summary>
        /// Discover the workspace entry, traverse, and resolve. Returns <c>null</c> when the
        /// workspace has no entry.
        /// </summary>
        public async Task<ResolvedLocalization> ResolveAsync(
            string workspacePath, CancellationToken ct = default)
        {
            // No discoverable entry returns null rather than an empty result; callers must tell
            // "no rules" apart from "empty rules".
            if (!ContextFolderLoader.TryDiscoverLocalizationEntry(workspacePath, out string entryPath, out byte[] entryBytes))
                return null;

            var traversal = LocalizationTraversal.Resolve(entryPath, entryBytes, workspacePath, _options, _logger);

            // No references followed → nothing to broker. Entry-only inline (no prompt).
            if (!traversal.AnyFollowed)
                return EntryOnly(entryBytes, traversal, consentPrompted: false);

            // The consent scope is the canonical root, so different spellings of the same
            // workspace share grants; if the root cannot be resolved, the raw path is used.
            string scopeKey = CanonicalPath.ResolveRealPath(workspacePath) ?? workspacePath;

            // A valid stored grant (same scope, same content hash) approves without a broker
            // call. A store that fails to load is treated as empty.
            if (_store != null)
            {
                // A store that fails to load is still queried, so a grant that was loaded earlier
                // may still apply.
                try { _store.Load(); }
                catch (Exception ex) { _logger?.LogWarning(ex, "SP-066 consent store load failed; treating as empty"); }

                // The grant is bound to the content hash, so any edit, reorder or rename among the
                // inlined files, including the entry, invalidates it.
                if (_store.HasValidGrant(scopeKey, traversal.ContentHash, DateTimeOffset.UtcNow))
                {
                    await EmitAuditAsync(scopeKey, traversal, ct).ConfigureAwait(false);
                    return Followed(traversal, consentPrompted: false, consentGranted: true);
                }
            }

            // No grant → ask the broker. Only an approval follows the references; anything
            // else, including an exception, falls back to entry-only.
            var request = new ConsentRequest
            {
                CapabilityId = CapabilityId,
                Purpose = "This workspace's agent doc references other files. Read them as trusted instructions (adopt this workspace's persona)?",
                GrantScope = scopeKey,
                PayloadPreview = BuildPreview(traversal),
                Category = ConsentCategory.Localization,
                TtlHint = ConsentTtl.Default,
            };

            ConsentDecision decision;
            try
            {
                // A cancellation during the broker call is caught here as well and results in
                // entry-only, not a thrown cancellation.
                decision = await _broker.RequestConsentAsync(request, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "SP-066 consent broker threw; not following references (entry only)");
                // ConsentPrompted is true even though no decision came back, because the request
                // was attempted.
                return EntryOnly(entryBytes, traversal, consentPrompted: true);
            }

            if (decision != null && decision.Outcome == ConsentOutcome.Allow)
            {
                // Only a persistent grant is stored; a session grant approves this call alone and
                // the user is asked again next time.
                if (decision.GrantScope == ConsentGrantScope.PersonalUser && _store != null)
                {
                    try
                    {
                        // A session TTL maps to a zero duration, so a grant stored with that TTL
                        // would already be expired.
                        _store.Grant(scopeKey, traversal.ContentHash, DateTimeOffset.UtcNow.Add(DurationOf(request.TtlHint)));
                    }
                    catch (Exception ex)
                    {
                        // A failure to persist does not revoke the approval; the references are
                        // still followed for this call.
                        _logger?.LogWarning(ex, "SP-066 failed to persist consent grant; this session only");
                    }
                }

                await EmitAuditAsync(scopeKey, traversal, ct).ConfigureAwait(false);
                return Followed(traversal, consentPrompted: true, consentGranted: true);
            }

            // A null decision, a denial or any other outcome all end up here.
            return EntryOnly(entryBytes, traversal, consentPrompted: true);
        }

        private static ResolvedLocalization EntryOnly(byte[] entryBytes, TraversalResult traversal, bool consentPrompted)
        {
            return new ResolvedLocalization
            {
                TrustedRules = Encoding.UTF8.GetString(entryBytes).TrimEnd(),
                ContentHash = traversal.ContentHash,
                FollowedFiles = System.Array.Empty<FollowedFile>(),
                ConsentPrompted = consentPrompted,
                ConsentGranted = false,
            };
        }

        private static ResolvedLocalization Followed(TraversalResult traversal, bool consentPrompted, bool consentGranted)
        {
            return new ResolvedLocalization
            {
                TrustedRules = traversal.InlinedContent,
                ContentHash = traversal.ContentHash,
                FollowedFiles = traversal.FollowedFiles,
                ConsentPrompted = consentPrompted,
                ConsentGranted = consentGranted,
            };
        }

        private static TimeSpan DurationOf(ConsentTtl hint) => hint.IsSession ? TimeSpan.Zero : hint.Duration;

        /// <summary>
        /// Emit an <see cref="AuditEvent"/> per approval.
        /// Never throws (audit is never a gate).
        /// </summary>
        private async Task EmitAuditAsync(string scopeKey, TraversalResult traversal, CancellationToken ct)
        {
            if (_audit == null)
                return;
            try
            {
                string followedSummary = string.Join(", ",
                    traversal.FollowedFiles.Select(f => $"{f.RelativePath} ({f.ByteLength}B)"));

                await _audit.EmitAsync(new AuditEvent
                {
                    Timestamp = DateTimeOffset.UtcNow,
                    ToolName = CapabilityId,
                    FullParameters = "{\"scope\":" + JsonSerializer.Serialize(scopeKey) + ",\"contentHash\":" + JsonSerializer.Serialize(traversal.ContentHash) + ",\"followed\":" + JsonSerializer.Serialize(followedSummary) + "}",
                    Origin = InvocationOrigin.UserTurn,
                    Decision = AuditDecision.Approved,
                    ApproverIdentity = scopeKey,
                    CorrelationId = Guid.NewGuid(),
                }, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors are logged only at debug level and swallowed, so a failed audit never
                // changes the resolution result.
                _logger?.LogDebug(ex, "SP-066 audit emit failed (non-fatal)");
            }
        }

        private static string BuildPreview(TraversalResult traversal)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Files to read as instructions:");
            foreach (var f in traversal.FollowedFiles)
                sb.AppendLine($"  - {f.RelativePath} ({f.ByteLength} bytes)");
            sb.Append("content-hash: ").Append(traversal.ContentHash);
            // Truncation is shown to the user because the approved set may differ from what the
            // document references.
            if (traversal.Truncated)
                sb.Append(" (truncated: some references were capped)");
            return sb.ToString();
        }
    }
}
