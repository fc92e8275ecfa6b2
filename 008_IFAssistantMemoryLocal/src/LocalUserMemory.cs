/*
 * Keeps a user's profile, facts, workspace access records and preferences in one in-memory store.
 * The store is saved as indented JSON to facts.json under the storage directory, and an HMAC is
 * written after each save and checked on load. Fact writes pass through sanitizing and validation,
 * then a consent check through the consent registry (optionally tied to a rules hash), then
 * session, global and per-workspace limits, before they are appended and saved. Facts are never
 * removed from the list: forgetting and key replacement stamp SupersededAt, and every read and
 * count filters on it. All members work on whatever _store holds, so LoadAsync must run first for
 * persisted data to be seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions.Memory;
using Microsoft.Extensions.Logging;

namespace IF.Assistant.Memory.Local;

/// <summary>
/// Local file storage implementation of IUserMemory.
/// Stores user identity, facts, workspace access, and consent in JSON files
/// under ~/.ifassistant/memory/.
/// </summary>
/// <remarks>
/// <para>
/// This implementation lives OUTSIDE the assistant sandbox. The assistant reads via <see cref="Recall"/>
/// and <see cref="Profile"/>, but write operations (remember, forget) must be called from
/// application code — never exposed as assistant-initiated tool calls.
/// </para>
/// <para>
/// File format: JSON with HMAC integrity. Same security hardening as .ifassistant/ config:
/// symlink rejection, permission checking, content limits, HMAC verification.
/// </para>
/// </remarks>
public sealed class LocalUserMemory : IUserMemory
{
    private readonly LocalUserMemoryOptions _options;
    private readonly ILogger _logger;
    private readonly string _storagePath;
    private readonly FileSecurityGuard _securityGuard;
    /// <summary>
    /// Consent grants and the audit trail are kept by these two helpers in the same storage
    /// directory as the facts file.
    /// </summary>
    private readonly ConsentRegistry _consentRegistry;
    private readonly AuditLogger _auditLogger;

    /// <summary>
    /// Counts successful remember calls on this instance. It is only ever incremented, so the
    /// per-session budget lasts for the lifetime of this object.
    /// </summary>
    private int _sessionRememberCount;
    private bool _loaded;
    /// <summary>
    /// LoadAsync replaces this object wholesale. A SaveAsync made before loading writes this empty
    /// default store over the file.
    /// </summary>
    private MemoryStore _store = new();

    public LocalUserMemory(LocalUserMemoryOptions options, ILogger logger)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // This is either the configured StoragePath or ~/.ifassistant/memory when none is set. The
        // registry and audit logger below both receive the same path.
        _storagePath = options.GetEffectiveStoragePath();
        _securityGuard = new FileSecurityGuard(logger);
        _consentRegistry = new ConsentRegistry(_storagePath, logger, options.ConsentTtl);
        _auditLogger = new AuditLogger(_storagePath, logger);
    }

    #region IUserMemory Implementation

    /// <inheritdoc />
    public UserProfile Profile => _store.Profile;

    /// <inheritdoc />
    public async Task UpdateProfileAsync(Action<UserProfile> update, CancellationToken ct = default)
    {
        // The callback mutates the live profile object and then the whole store is saved. If the
        // callback throws, the save is skipped, but any changes it already made stay in memory.
        update(_store.Profile);
        await SaveAsync(ct);
    }

    /// <inheritdoc />
    public async Task<MemoryWriteResult> RememberAsync(
        string fact,
        MemoryCategory category,
        string sourceWorkspace,
        CancellationToken ct = default)
    {
        // Validate content security
        var sanitized = ContentValidator.Sanitize(fact);
        // Validate returns null when the text is accepted, and a failed result otherwise; that
        // result is returned to the caller unchanged.
        var validation = ContentValidator.Validate(sanitized);
        if (validation != null)
        {
            // Rejected attempts are audited with the original fact text, while the success entry
            // further down records the sanitized text.
            await _auditLogger.LogAsync("remember", sourceWorkspace, category.ToString(), fact,
                validation.Error?.ToString() ?? "rejected", ct);
            return validation;
        }

        // Check write consent
        if (!HasConsent(sourceWorkspace))
        {
            await _auditLogger.LogAsync("remember", sourceWorkspace, category.ToString(), fact,
                "consent_required", ct);
            return MemoryWriteResult.Fail(
                MemoryWriteError.ConsentRequired,
                $"Workspace '{sourceWorkspace}' has not been granted consent for user-scope writes. " +
                $"Consent must be granted by the application (CLI prompt or IDE dialog), not by the assistant.");
        }

        // Check session write budget
        var boundsResult = CheckBounds(sourceWorkspace);
        // CheckBounds checks the session budget, the global fact limit and the per-workspace
        // limit, in that order, and returns the first failure.
        if (boundsResult != null)
        {
            await _auditLogger.LogAsync("remember", sourceWorkspace, category.ToString(), fact,
                "capacity_exceeded", ct);
            return boundsResult;
        }

        // Store fact
        var userFact = new UserFact
        {
            Content = sanitized,
            Category = category,
            LearnedAt = DateTimeOffset.UtcNow,
            Source = sourceWorkspace
        };

        // The fact is added and the counter raised before saving. If SaveAsync throws, both
        // changes stay in memory and no "ok" audit entry is written.
        _store.Facts.Add(userFact);
        _sessionRememberCount++;

        await SaveAsync(ct);
        await _auditLogger.LogAsync("remember", sourceWorkspace, category.ToString(), sanitized, "ok", ct);

        return MemoryWriteResult.Ok($"Remembered: {sanitized}");
    }

    /// <inheritdoc />
    public async Task<MemoryWriteResult> RememberByKeyAsync(
        string key,
        string value,
        MemoryCategory category,
        string sourceWorkspace,
        CancellationToken ct = default)
    {
        // Only the combined "key: value" string is validated. The stored Content is the sanitized
        // value, and the sanitized key goes into its own field.
        var sanitizedKey = ContentValidator.Sanitize(key);
        // Example: key "editor" and value "vim" are validated as "editor: vim", then stored as Key
        // "editor" with Content "vim". Unlike RememberAsync, none of the rejections in this method
        // write an audit entry.
        var sanitizedValue = ContentValidator.Sanitize(value);
        var combined = $"{sanitizedKey}: {sanitizedValue}";
        var sanitized = ContentValidator.Sanitize(combined);
        var validation = ContentValidator.Validate(sanitized);
        if (validation != null)
        {
            return validation;
        }

        if (!HasConsent(sourceWorkspace))
        {
            return MemoryWriteResult.Fail(MemoryWriteError.ConsentRequired,
                $"Workspace '{sourceWorkspace}' has not been granted consent for user-scope writes.");
        }

        // The limits count active facts that include any fact this call is about to supersede, so
        // replacing an existing key is refused once a limit is reached.
        var boundsResult = CheckBounds(sourceWorkspace);
        if (boundsResult != null)
        {
            return boundsResult;
        }

        // Find and supersede existing fact with same key
        UserFact? replaced = null;
        // Every active fact with the same key is superseded, not only the first. The == comparison
        // is ordinal and case-sensitive, and replaced ends up holding the last match.
        foreach (var existing in _store.Facts)
        {
            if (existing.Key == sanitizedKey && !existing.SupersededAt.HasValue)
            {
                existing.SupersededAt = DateTimeOffset.UtcNow;
                replaced = existing;
            }
        }

        var userFact = new UserFact
        {
            Content = sanitizedValue,
            Key = sanitizedKey,
            Category = category,
            LearnedAt = DateTimeOffset.UtcNow,
            Source = sourceWorkspace
        };

        _store.Facts.Add(userFact);
        _sessionRememberCount++;
        await SaveAsync(ct);

        await _auditLogger.LogAsync("remember_by_key", sourceWorkspace, category.ToString(),
            sanitized, "ok", ct);

        // The message shows the raw key and value as passed in, not their sanitized forms.
        return MemoryWriteResult.Ok(
            replaced != null ? $"Updated '{key}' (replaced previous value)" : $"Remembered: {key}={value}",
            replaced);
    }

    /// <inheritdoc />
    public IReadOnlyList<UserFact> Recall(string topic)
    {
        // Matching is a case-insensitive substring test on Content or Key, over active facts only,
        // with the newest first. An empty topic matches every active fact, because an empty span
        // is contained in any text.
        var lower = topic.ToLowerInvariant();
        return _store.Facts
            .Where(f => !f.SupersededAt.HasValue &&
                       (f.Content.AsSpan().Contains(lower.AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                        (f.Key != null && f.Key.AsSpan().Contains(lower.AsSpan(), StringComparison.OrdinalIgnoreCase))))
            .OrderByDescending(f => f.LearnedAt)
            .ToList();
    }

    /// <inheritdoc />
    public IReadOnlyList<UserFact> RecallByCategory(MemoryCategory category)
    {
        return _store.Facts
            .Where(f => !f.SupersededAt.HasValue && f.Category == category)
            .OrderByDescending(f => f.LearnedAt)
            .ToList();
    }

    /// <inheritdoc />
    public async Task<int> ForgetAsync(string topic, CancellationToken ct = default)
    {
        var count = 0;
        var now = DateTimeOffset.UtcNow;

        // "all" in any letter case supersedes every active fact. Every fact this call supersedes,
        // whichever branch runs, gets the same timestamp.
        if (topic.Equals("all", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var fact in _store.Facts.Where(f => !f.SupersededAt.HasValue))
            {
                fact.SupersededAt = now;
                count++;
            }
        }
        else
        {
            var lower = topic.ToLowerInvariant();
            foreach (var fact in _store.Facts.Where(f => !f.SupersededAt.HasValue &&
                (f.Content.AsSpan().Contains(lower.AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                 (f.Key != null && f.Key.AsSpan().Contains(lower.AsSpan(), StringComparison.OrdinalIgnoreCase)))))
            {
                fact.SupersededAt = now;
                count++;
            }
        }

        // When nothing matched, nothing is saved or audited. The audit entry carries an empty
        // workspace because forgetting is not tied to one.
        if (count > 0)
        {
            await SaveAsync(ct);
            await _auditLogger.LogAsync("forget", "", null, topic,
                $"ok:removed={count}", ct);
        }

        return count;
    }

    /// <inheritdoc />
    public async Task RecordWorkspaceAccessAsync(string workspacePath, CancellationToken ct = default)
    {
        // GetFullPath resolves a relative path against the current directory. Lookup ignores case,
        // so paths that differ only in letter case share one record.
        var normalized = Path.GetFullPath(workspacePath);
        var existing = _store.WorkspaceAccesses.FirstOrDefault(w =>
            w.Path.Equals(normalized, StringComparison.OrdinalIgnoreCase));

        if (existing != null)
        {
            // The record is replaced rather than mutated, keeping its list position and LastTask.
            // For example, a record with SessionCount 3 becomes 4.
            var idx = _store.WorkspaceAccesses.IndexOf(existing);
            _store.WorkspaceAccesses[idx] = new WorkspaceAccess
            {
                Path = normalized,
                LastAccessed = DateTimeOffset.UtcNow,
                SessionCount = existing.SessionCount + 1,
                LastTask = existing.LastTask
            };
        }
        else
        {
            _store.WorkspaceAccesses.Add(new WorkspaceAccess
            {
                Path = normalized,
                LastAccessed = DateTimeOffset.UtcNow,
                SessionCount = 1
            });
        }

        await SaveAsync(ct);
    }

    /// <inheritdoc />
    public IReadOnlyList<WorkspaceAccess> GetRecentWorkspaces(int maxResults = 10)
    {
        // Ordered newest first by LastAccessed; a maxResults of zero or less yields an empty list.
        return _store.WorkspaceAccesses
            .OrderByDescending(w => w.LastAccessed)
            .Take(maxResults)
            .ToList();
    }

    /// <inheritdoc />
    public string? GetPreference(string key)
    {
        // A missing key gives null. Keys use the dictionary's default comparer, which is
        // case-sensitive.
        _store.Preferences.TryGetValue(key, out var value);
        return value;
    }

    /// <inheritdoc />
    public async Task SetPreferenceAsync(string key, string value, CancellationToken ct = default)
    {
        // Assigning through the indexer adds a new key or overwrites an existing value, then the
        // whole store is saved.
        _store.Preferences[key] = value;
        await SaveAsync(ct);
    }

    #endregion

    #region Consent

    /// <inheritdoc />
    public bool HasConsent(string workspacePath)
    {
        // Consent first requires a live entry in the registry.
        if (!_consentRegistry.HasConsent(workspacePath))
        {
            return false;
        }

        // If a rules hash provider is configured, verify it matches
        var currentHash = _options.RulesHashProvider?.Invoke(workspacePath);
        // If no provider is configured, or it returns null for this path, registry consent alone
        // is enough. Otherwise the stored rules hash must validate against the current one.
        return currentHash == null || _consentRegistry.ValidateRulesHash(workspacePath, currentHash);
    }

    /// <inheritdoc />
    public Task GrantConsentAsync(string workspacePath, string? rulesHash, CancellationToken ct = default)
    {
        // The grant is handled entirely by the registry; the facts file is not written.
        return _consentRegistry.GrantConsentAsync(workspacePath, rulesHash, ct);
    }

    /// <inheritdoc />
    public Task RevokeConsentAsync(string workspacePath, CancellationToken ct = default)
    {
        return _consentRegistry.RevokeConsentAsync(workspacePath, ct);
    }

    /// <inheritdoc />
    public IReadOnlyList<WorkspaceConsent> GetConsentedWorkspaces()
    {
        return _consentRegistry.GetConsentedWorkspaces();
    }

    #endregion

    #region Audit & Export

    /// <inheritdoc />
    public IReadOnlyList<AuditEntry> GetAuditTrail(int maxEntries = 100)
    {
        return _auditLogger.GetAuditTrail(maxEntries);
    }

    /// <inheritdoc />
    public Task<MemorySnapshot> ExportAsync(CancellationToken ct = default)
    {
        // Facts and workspaces are copied into new lists holding the same objects, Preferences
        // into a new dictionary, and Profile is the live instance. At most 1000 audit entries are
        // requested.
        var snapshot = new MemorySnapshot
        {
            ExportedAt = DateTimeOffset.UtcNow,
            Profile = _store.Profile,
            Facts = _store.Facts.ToList(),
            Workspaces = _store.WorkspaceAccesses.ToList(),
            Consents = _consentRegistry.GetConsentedWorkspaces(),
            Preferences = new Dictionary<string, string>(_store.Preferences),
            AuditTrail = _auditLogger.GetAuditTrail(1000) // Last 1000 entries
        };

        return Task.FromResult(snapshot);
    }

    #endregion

    #region Load & Save

    /// <summary>
    /// Loads the memory store from disk with integrity verification.
    /// </summary>
    public async Task LoadAsync(CancellationToken ct = default)
    {
        // The directory is secured and stale locks are cleared before anything is read.
        _securityGuard.EnsureSecureDirectory(_storagePath);
        _securityGuard.CleanupOrphanedLocks(_storagePath);

        // Load consent registry
        await _consentRegistry.LoadAsync(ct);

        var factsPath = GetFactsPath();
        // A missing facts file is a normal first run and gives an empty store.
        if (!File.Exists(factsPath))
        {
            _store = new MemoryStore();
            _loaded = true;
            return;
        }

        _securityGuard.ValidatePathSafety(factsPath, _storagePath);

        var content = await FileIO.ReadAllBytesAsync(factsPath, ct);

        // Verify HMAC integrity
        if (!await _securityGuard.VerifyFileHmacAsync(factsPath, content, ct))
        {
            // A non-empty file that fails HMAC verification is not parsed at all. An empty file
            // that fails falls through, and deserializing the empty text throws, which the catch
            // below turns into a fresh store.
            if (content.Length > 0)
            {
                _logger.LogError("UserMemoryIntegrityFailure: HMAC verification failed. Refusing to load.");
                _store = new MemoryStore();
                _loaded = true;
                return;
            }
        }

        try
        {
            var json = Encoding.UTF8.GetString(content);
            // A JSON literal null deserializes to null, so it falls back to an empty store.
            _store = JsonSerializer.Deserialize<MemoryStore>(json, JsonOptions) ?? new MemoryStore();
        }
        catch (Exception ex)
        {
            // Unreadable JSON is logged and replaced by an empty store. The file on disk is left
            // as it is until the next save.
            _logger.LogWarning(ex, "Failed to deserialize user memory, starting fresh");
            _store = new MemoryStore();
        }

        _loaded = true;
        // Only active facts are counted; superseded ones stay in the store but are left out of
        // this figure.
        _logger.LogInformation("User memory loaded: {FactCount} facts, {WorkspaceCount} workspaces",
            _store.Facts.Count(f => !f.SupersededAt.HasValue), _store.WorkspaceAccesses.Count);
    }

    /// <summary>
    /// Saves the memory store to disk with HMAC integrity.
    /// </summary>
    public async Task SaveAsync(CancellationToken ct = default)
    {
        // Path checks run before the lock is taken. The using declaration holds the lock until the
        // method returns, so it covers the write, the move and the HMAC write.
        _securityGuard.EnsureSecureDirectory(_storagePath);

        var factsPath = GetFactsPath();
        _securityGuard.ValidatePathSafety(factsPath, _storagePath);

        using var lockHandle = await _securityGuard.AcquireLockAsync(_storagePath, ct);

        var json = JsonSerializer.Serialize(_store, JsonOptions);
        var content = Encoding.UTF8.GetBytes(json);

        // An oversized store is only logged; it is still written in full.
        if (content.Length > _options.MaxFileSizeBytes)
        {
            _logger.LogWarning("User memory file size ({Size} bytes) exceeds limit ({Limit} bytes)",
                content.Length, _options.MaxFileSizeBytes);
        }

        // Writing to a temporary file and then moving it over facts.json means a failure during
        // the write leaves the previous file in place.
        var tempPath = factsPath + ".tmp";
        await FileIO.WriteAllBytesAsync(tempPath, content, ct);
        FileIO.MoveWithOverwrite(tempPath, factsPath);

        // The HMAC is computed from the same bytes that were just written to facts.json.
        await _securityGuard.WriteHmacFileAsync(factsPath, content, ct);
    }

    /// <summary>
    /// Validates the storage integrity and permissions.
    /// </summary>
    public async Task<StorageDiagnostic> ValidateStorageAsync(CancellationToken ct = default)
    {
        var warnings = new List<string>();
        var isWritable = false;
        var integrityVerified = false;

        try
        {
            _securityGuard.EnsureSecureDirectory(_storagePath);
            var testFile = Path.Combine(_storagePath, ".write-test");
            // Writability is checked by creating and deleting a probe file in the storage
            // directory.
            await FileIO.WriteAllTextAsync(testFile, "test", ct);
            File.Delete(testFile);
            isWritable = true;
        }
        catch (Exception ex)
        {
            warnings.Add("Storage not writable: " + ex.Message);
        }

        var permissionsOk = _securityGuard.ValidatePermissions(_storagePath);
        if (!permissionsOk)
        {
            warnings.Add("Storage directory permissions allow access by other users.");
        }

        var factsPath = GetFactsPath();
        // Integrity counts as verified when no facts file exists yet.
        integrityVerified = true;
        if (File.Exists(factsPath))
        {
            var content = await FileIO.ReadAllBytesAsync(factsPath, ct);
            integrityVerified = await _securityGuard.VerifyFileHmacAsync(factsPath, content, ct);
            if (!integrityVerified)
            {
                warnings.Add("HMAC integrity verification failed — data may be tampered.");
            }
        }

        // The fact count comes from the in-memory store, while the file size comes from disk, so
        // the two can differ if LoadAsync has not run.
        var activeFacts = _store.Facts.Count(f => !f.SupersededAt.HasValue);
        var fileSize = File.Exists(factsPath) ? new FileInfo(factsPath).Length : 0;

        // With the default MaxFacts of 1000, this warns only above 800 active facts. The capacity
        // log in CheckBounds already fires at exactly 800.
        if (activeFacts > _options.MaxFacts * 0.8)
        {
            warnings.Add($"Approaching fact limit: {activeFacts}/{_options.MaxFacts}");
        }

        return new StorageDiagnostic
        {
            IsWritable = isWritable,
            PermissionsCorrect = permissionsOk,
            IntegrityVerified = integrityVerified,
            EncryptionActive = false,
            FactCount = activeFacts,
            FileSizeBytes = fileSize,
            Warnings = warnings
        };
    }

    #endregion

    #region Private Helpers

    private string GetFactsPath() => Path.Combine(_storagePath, "facts.json");

    /// <summary>
    /// Returns null when a write may go ahead, or the first limit that is hit. Defaults are 50
    /// calls per session, 1000 active facts and 100 per workspace.
    /// </summary>
    private MemoryWriteResult? CheckBounds(string sourceWorkspace)
    {
        if (_sessionRememberCount >= _options.MaxRememberCallsPerSession)
        {
            return MemoryWriteResult.Fail(MemoryWriteError.CapacityExceeded,
                $"Session limit reached ({_options.MaxRememberCallsPerSession} remember calls). " +
                "Try again in the next session.");
        }

        var activeFacts = _store.Facts.Count(f => !f.SupersededAt.HasValue);
        if (activeFacts >= _options.MaxFacts)
        {
            return MemoryWriteResult.Fail(MemoryWriteError.CapacityExceeded,
                $"Memory is full ({_options.MaxFacts} facts). Forget some facts to make room.");
        }

        // Source is compared, ignoring case, with the workspace string exactly as passed. It is
        // not run through GetFullPath the way RecordWorkspaceAccessAsync does.
        var workspaceFacts = _store.Facts.Count(f =>
            !f.SupersededAt.HasValue && f.Source.Equals(sourceWorkspace, StringComparison.OrdinalIgnoreCase));
        if (workspaceFacts >= _options.MaxFactsPerWorkspace)
        {
            return MemoryWriteResult.Fail(MemoryWriteError.CapacityExceeded,
                $"Workspace fact limit reached ({_options.MaxFactsPerWorkspace}). Forget some facts from this workspace.");
        }

        // Logs once the store is at 80% or more. For example, 850 of 1000 logs "85% capacity"; the
        // write still goes ahead.
        if (activeFacts >= _options.MaxFacts * 0.8)
        {
            _logger.LogWarning("User memory at {Percent}% capacity ({Count}/{Max})",
                (int)(activeFacts * 100.0 / _options.MaxFacts), activeFacts, _options.MaxFacts);
        }

        return null;
    }

    /// <summary>
    /// Enums are written as their names rather than numbers, so category values in the JSON file
    /// stay readable.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    #endregion

    #region Internal Model

    /// <summary>
    /// The root object of facts.json. The JSON property names set here are the on-disk keys and
    /// must stay stable for existing files to load.
    /// </summary>
    private sealed class MemoryStore
    {
        /// <summary>
        /// Defaults to 1 on new stores; nothing shown in this class reads or checks it.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; } = 1;

        [JsonPropertyName("profile")]
        public UserProfile Profile { get; set; } = new();

        [JsonPropertyName("facts")]
        public List<UserFact> Facts { get; set; } = [];

        [JsonPropertyName("workspace_accesses")]
        public List<WorkspaceAccess> WorkspaceAccesses { get; set; } = [];

        [JsonPropertyName("preferences")]
        public Dictionary<string, string> Preferences { get; set; } = [];
    }

    #endregion
}
