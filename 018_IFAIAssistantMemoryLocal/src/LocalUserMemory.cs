/*
 * Keeps per-user memory (a profile, facts, workspace accesses and preferences) in one cached
 * MemoryStore that is persisted as a single JSON file in the storage directory. Mutating methods
 * first call EnsureLoadedAsync, which loads the file once after an HMAC check by
 * FileSecurityGuard. They then change the cached store and call SaveAsync, which serializes it,
 * writes a temp file, renames it over facts.json and writes a new HMAC. Before a fact is added, it
 * goes through sanitization, validation, a consent check through ConsentRegistry and capacity
 * limits. No method removes a fact from the list: forgetting or replacing one sets SupersededAt,
 * and the recall methods skip such facts.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using IF.AI.Assistant.Abstractions.Memory;
using IF.AI.Assistant.Core.Memory;
using IF.AI.Assistant.Core.Security;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Memory.Local;

/// <summary>
/// Filesystem-backed persistent user memory store.
///
/// Storage location: ~/.ifassistant/memory/ (or Options.StoragePath for testing)
/// Files:
///   facts.json         — facts about the user
///
/// Concurrency: file locking for single-process safety.
/// Reads are cached in-memory after load; writes flush immediately.
/// </summary>
public sealed class LocalUserMemory : IUserMemory
{
    /// <summary>
    /// Supplies the capacity limits, the consent TTL, the size warning threshold and the optional
    /// rules hash provider.
    /// </summary>
    private readonly LocalUserMemoryOptions _options;
    private readonly ILogger _logger;
    /// <summary>
    /// Resolved once in the constructor, so the facts file, consent data, audit log and lock files
    /// all share this directory.
    /// </summary>
    private readonly string _storagePath;
    private readonly FileSecurityGuard _securityGuard;
    private readonly ConsentRegistry _consentRegistry;
    private readonly AuditLogger _auditLogger;

    /// <summary>
    /// Shared by load and save; enums are written by name, so categories appear as text in
    /// facts.json.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    // In-memory state
    private MemoryStore _store = new();
    /// <summary>
    /// Counts successful RememberAsync and RememberByKeyAsync calls since this instance was created
    /// and is never reset, so CheckBounds treats the instance's lifetime as the session.
    /// </summary>
    private int _sessionRememberCount;
    /// <summary>
    /// Volatile so that the unlocked fast-path check in EnsureLoadedAsync sees a true written by
    /// another thread.
    /// </summary>
    private volatile bool _loaded;
    /// <summary>
    /// A semaphore rather than a lock because the load it guards awaits I/O.
    /// </summary>
    private readonly SemaphoreSlim _loadLock = new(1, 1);
    /// <summary>
    /// Guards additions to the fact list, supersession marking and serialization in SaveAsync.
    /// Profile, workspace and preference changes are made without it.
    /// </summary>
    private readonly object _stateLock = new();

    public LocalUserMemory(LocalUserMemoryOptions options, ILogger logger)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _storagePath = options.GetEffectiveStoragePath();
        // Local copy captured by the key factory lambda, so that the key provider receives the
        // resolved path; creating the key is left to the guard.
        var storagePath = _storagePath;
        _securityGuard = new FileSecurityGuard(logger, () => ConsentKeyProvider.GetOrCreateKey(storagePath, logger));
        _consentRegistry = new ConsentRegistry(
            _storagePath, logger, _securityGuard, options.ConsentTtl);
        _auditLogger = new AuditLogger(_storagePath, logger);
    }

    // ──────────────────────────────────────────────
    // IUserMemory implementation
    // ──────────────────────────────────────────────

    public UserProfile Profile => _store.Profile;

    public async Task UpdateProfileAsync(
        Action<UserProfile> update,
        CancellationToken ct = default)
    {
        // The update delegate runs directly on the live cached profile. If it throws, SaveAsync is
        // skipped and any partial change stays only in memory.
        await EnsureLoadedAsync(ct);
        update(_store.Profile);
        await SaveAsync(ct);
    }

    public async Task<MemoryWriteResult> RememberAsync(
        string fact,
        MemoryCategory category,
        string sourceWorkspace,
        CancellationToken ct = default)
    {
        // The order is load, sanitize, validate, consent, capacity, add, save, audit; the first
        // failing step returns its result.
        await EnsureLoadedAsync(ct);

        // Content validation
        var sanitized = ContentValidator.Sanitize(fact);
        // Validate returns null when the content is acceptable, otherwise a failed result that is
        // returned as is.
        var validation = ContentValidator.Validate(sanitized);
        if (validation is not null)
        {
            // Rejections are audited with null content, so rejected text is not written to the
            // audit trail.
            await _auditLogger.LogAsync("remember", sourceWorkspace, category.ToString(),
                null, validation.Error?.ToString() ?? "rejected", ct);
            return validation;
        }

        // Consent check
        if (!HasConsent(sourceWorkspace))
        {
            await _auditLogger.LogAsync("remember", sourceWorkspace, category.ToString(),
                null, "consent_required", ct);
            return MemoryWriteResult.Fail(
                MemoryWriteError.ConsentRequired,
                $"Workspace '{sourceWorkspace}' has not been granted consent for user-scope writes. " +
                "Consent must be granted by the application (CLI prompt or IDE dialog), not by the assistant.");
        }

        // Capacity check
        var boundsResult = CheckBounds(sourceWorkspace);
        if (boundsResult is not null)
        {
            await _auditLogger.LogAsync("remember", sourceWorkspace, category.ToString(),
                null, "capacity_exceeded", ct);
            return boundsResult;
        }

        // Key is left unset, so facts stored here never take part in the key-based supersession in
        // RememberByKeyAsync.
        var userFact = new UserFact
        {
            Content = sanitized,
            Category = category,
            LearnedAt = DateTimeOffset.UtcNow,
            Source = sourceWorkspace
        };

        // The list is changed under the same lock SaveAsync holds while serializing, so
        // serialization never enumerates a list that is changing.
        lock (_stateLock)
        {
            _store.Facts.Add(userFact);
            _sessionRememberCount++;
        }

        // If saving throws, the fact and the incremented counter remain in memory and no audit
        // entry is written.
        await SaveAsync(ct);
        await _auditLogger.LogAsync("remember", sourceWorkspace, category.ToString(), sanitized, "ok", ct);

        return MemoryWriteResult.Ok($"Remembered: {sanitized}", (UserFact?)null);
    }

    /// <summary>
    /// Remember a key→value fact using supersession semantics.
    /// If a fact with the same key already exists (not superseded), the old fact
    /// is marked as superseded and replaced with the new value.
    /// </summary>
    public async Task<MemoryWriteResult> RememberByKeyAsync(
        string key,
        string value,
        MemoryCategory category,
        string sourceWorkspace,
        CancellationToken ct = default)
    {
        await EnsureLoadedAsync(ct);

        var sanitizedKey = ContentValidator.Sanitize(key);
        var sanitizedValue = ContentValidator.Sanitize(value);
        // Combined form used for validation and for the audit entry; the stored fact keeps key and
        // value separate. Example: key "editor" and value "vim" give "editor: vim".
        var sanitized = $"{sanitizedKey}: {sanitizedValue}";

        // The value is checked on its own first, then the combined text; the first failure wins.
        // Unlike RememberAsync, rejections here are not audited.
        var validation = ContentValidator.Validate(sanitizedValue) 
                      ?? ContentValidator.Validate(sanitized);
        if (validation is not null)
        {
            return validation;
        }

        if (!HasConsent(sourceWorkspace))
        {
            return MemoryWriteResult.Fail(
                MemoryWriteError.ConsentRequired,
                $"Workspace '{sourceWorkspace}' has not been granted consent for user-scope writes.");
        }

        // The fact about to be superseded still counts as active here. With MaxFacts 1000 and 1000
        // active facts including one keyed "editor", updating "editor" is rejected.
        var boundsResult = CheckBounds(sourceWorkspace);
        if (boundsResult is not null)
        {
            return boundsResult;
        }

        // Supersede existing facts with the same key
        UserFact? replaced = null;
        // Every active fact whose key matches exactly (case-sensitive) is marked. If several
        // match, replaced ends up holding the last one in list order.
        lock (_stateLock)
        {
            foreach (var existing in _store.Facts)
            {
                if (existing.Key == sanitizedKey && !existing.SupersededAt.HasValue)
                {
                    existing.SupersededAt = DateTimeOffset.UtcNow;
                    replaced = existing;
                }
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

        // A separate lock block from the marking above, so the marking and the addition are not
        // one atomic step.
        lock (_stateLock)
        {
            _store.Facts.Add(userFact);
            _sessionRememberCount++;
        }

        await SaveAsync(ct);
        await _auditLogger.LogAsync("remember_by_key", sourceWorkspace, category.ToString(), sanitized, "ok", ct);

        // The result carries the superseded fact, or null when the key was new.
        return MemoryWriteResult.Ok(
            replaced is not null
                ? $"Updated '{sanitizedKey}' (replaced previous value)"
                : $"Remembered: {sanitizedKey}={sanitizedValue}",
            replaced);
    }

    /// <summary>
    /// Case-insensitive substring match on Content or Key, newest first. It reads the store without
    /// loading or locking, so before the first load it searches the empty initial store. An empty
    /// topic matches every active fact.
    /// </summary>
    public IReadOnlyList<UserFact> Recall(string topic)
    {
        var lower = topic.ToLowerInvariant();
        return _store.Facts
            .Where(f => !f.SupersededAt.HasValue &&
                        (f.Content.AsSpan().Contains(lower.AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                         (f.Key is not null && f.Key.AsSpan().Contains(lower.AsSpan(), StringComparison.OrdinalIgnoreCase))))
            .OrderByDescending(f => f.LearnedAt) // Most recent first
            .ToList();
    }

    /// <summary>
    /// Like Recall, this reads the cached store without triggering a load.
    /// </summary>
    public IReadOnlyList<UserFact> RecallByCategory(MemoryCategory category)
    {
        return _store.Facts
            .Where(f => !f.SupersededAt.HasValue && f.Category == category)
            .OrderByDescending(f => f.LearnedAt)
            .ToList();
    }

    public async Task<int> ForgetAsync(string topic, CancellationToken ct = default)
    {
        await EnsureLoadedAsync(ct);

        int count = 0;
        var now = DateTimeOffset.UtcNow;

        lock (_stateLock)
        {
            // The literal topic "all", in any case, supersedes every active fact instead of
            // matching it as text.
            if (topic.Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var f in _store.Facts.Where(f => !f.SupersededAt.HasValue))
                {
                    f.SupersededAt = now;
                    count++;
                }
            }
            else
            {
                // Uses the same matching as Recall, so "Vim" supersedes a fact containing "uses
                // vim daily".
                var lower = topic.ToLowerInvariant();
                foreach (var f in _store.Facts.Where(f => !f.SupersededAt.HasValue &&
                    (f.Content.AsSpan().Contains(lower.AsSpan(), StringComparison.OrdinalIgnoreCase) ||
                     (f.Key is not null && f.Key.AsSpan().Contains(lower.AsSpan(), StringComparison.OrdinalIgnoreCase)))))
                {
                    f.SupersededAt = now;
                    count++;
                }
            }
        }

        // Nothing is saved or audited when no fact matched. The audit entry uses an empty
        // workspace, because forgetting is not tied to one.
        if (count > 0)
        {
            await SaveAsync(ct);
            await _auditLogger.LogAsync("forget", "", null, topic, $"ok:removed={count}", ct);
        }

        return count;
    }

    public async Task RecordWorkspaceAccessAsync(
        string workspacePath,
        CancellationToken ct = default)
    {
        await EnsureLoadedAsync(ct);

        // Paths are made absolute and compared case-insensitively, so different spellings of one
        // directory share a single entry.
        var normalized = Path.GetFullPath(workspacePath);
        var existing = _store.WorkspaceAccesses.FirstOrDefault(
            w => w.Path.Equals(normalized, StringComparison.OrdinalIgnoreCase));

        if (existing is not null)
        {
            var idx = _store.WorkspaceAccesses.IndexOf(existing);
            // The entry is replaced by a new object instead of being mutated. A second visit
            // yields SessionCount 2 and keeps the previous LastTask.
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

    public IReadOnlyList<WorkspaceAccess> GetRecentWorkspaces(int maxResults = 10)
    {
        // Returns at most maxResults entries, most recently accessed first, from the cached store
        // without loading.
        return _store.WorkspaceAccesses
            .OrderByDescending(w => w.LastAccessed)
            .Take(maxResults)
            .ToList();
    }

    public string? GetPreference(string key)
    {
        // Returns null when the key is absent.
        _store.Preferences.TryGetValue(key, out var value);
        return value;
    }

    public async Task SetPreferenceAsync(
        string key,
        string value,
        CancellationToken ct = default)
    {
        await EnsureLoadedAsync(ct);
        // Overwrites any existing value for the key.
        _store.Preferences[key] = value;
        await SaveAsync(ct);
    }

    // ──────────────────────────────────────────────
    // Consent management
    // ──────────────────────────────────────────────

    public bool HasConsent(string workspacePath)
    {
        // The registry check, which applies the consent TTL, comes first; the rules hash is only
        // consulted for workspaces that already have consent.
        if (!_consentRegistry.HasConsent(workspacePath))
            return false;

        // TOCTOU mitigation: if the embedder provided a rules hash provider,
        // verify the live rules file hasn't changed since consent was granted.
        var liveHash = _options.RulesHashProvider?.Invoke(workspacePath);
        // When no provider is configured, or it returns null for a workspace without a rules file,
        // registry consent alone is enough.
        if (liveHash is not null && !_consentRegistry.ValidateRulesHash(workspacePath, liveHash))
        {
            return false; // Rules file changed — require re-consent
        }

        return true;
    }

    /// <summary>
    /// Consent is granted, revoked and listed directly through the registry, which the constructor
    /// gave the same storage path.
    /// </summary>
    public Task GrantConsentAsync(string workspacePath, string rulesHash, CancellationToken ct = default)
        => _consentRegistry.GrantConsentAsync(workspacePath, rulesHash, ct);

    public Task RevokeConsentAsync(string workspacePath, CancellationToken ct = default)
        => _consentRegistry.RevokeConsentAsync(workspacePath, ct);

    public IReadOnlyList<WorkspaceConsent> GetConsentedWorkspaces()
        => _consentRegistry.GetConsentedWorkspaces();

    public IReadOnlyList<AuditEntry> GetAuditTrail(int maxEntries = 100)
        => _auditLogger.GetAuditTrail(maxEntries);

    // ──────────────────────────────────────────────
    // Export / Import
    // ──────────────────────────────────────────────

    public async Task<MemorySnapshot> ExportAsync(CancellationToken ct = default)
    {
        // The export also includes superseded facts, a copied preferences dictionary and up to
        // 1000 audit entries.
        await EnsureLoadedAsync(ct);

        // Profile and facts are the live cached objects, not copies. The store is loaded from
        // disk first if it has not been loaded yet.
        var snapshot = new MemorySnapshot
        {
            ExportedAt = DateTimeOffset.UtcNow,
            Profile = _store.Profile,
            Facts = _store.Facts.ToList(),
            Workspaces = _store.WorkspaceAccesses.ToList(),
            Consents = _consentRegistry.GetConsentedWorkspaces(),
            Preferences = new Dictionary<string, string>(_store.Preferences),
            AuditTrail = _auditLogger.GetAuditTrail(1000)
        };

        return snapshot;
    }

    // ──────────────────────────────────────────────
    // File I/O
    // ──────────────────────────────────────────────

    private async Task EnsureLoadedAsync(CancellationToken ct)
    {
        // Fast path without the semaphore once loading has finished.
        if (_loaded)
            return;

        await _loadLock.WaitAsync(ct);
        try
        {
            // Checked again after acquiring, so a caller that waited during another caller's load
            // does not reload and replace the store.
            if (_loaded)
                return;

            // If LoadAsync throws, _loaded stays false and the next call tries again.
            await LoadAsync(ct);
        }
        finally
        {
            _loadLock.Release();
        }
    }

    /// <summary>
    /// Explicit load from disk. Called automatically on first access.
    /// </summary>
    public async Task LoadAsync(CancellationToken ct = default)
    {
        // Ensure directory and security permissions
        _securityGuard.EnsureSecureDirectory(_storagePath);
        // Runs on every load, before any file is read.
        _securityGuard.CleanupOrphanedLocks(_storagePath);
        // Consent data is loaded together with the facts, so HasConsent works after the first
        // mutating call.
        await _consentRegistry.LoadAsync(ct);

        var factsPath = GetFactsPath();
        if (!File.Exists(factsPath))
        {
            // A missing facts file is not an error: it yields an empty store with no HMAC check.
            _store = new MemoryStore();
            _loaded = true;
            return;
        }

        // Runs before the raw read, so a facts path that fails the guard's checks is never opened.
        _securityGuard.ValidatePathSafety(factsPath, _storagePath);

        // Read raw bytes to verify HMAC before JSON parsing
        var rawBytes = await FileIO.ReadAllBytesAsync(factsPath, ct);

        // HMAC integrity check: reject tampered files before parsing
        if (!await _securityGuard.VerifyFileHmacAsync(factsPath, rawBytes, ct) && rawBytes.Length != 0)
        {
            // SECURITY: Refuse to load tampered data. Start with empty store.
            _logger.LogError(
                "UserMemoryIntegrityFailure: HMAC verification failed. Refusing to load.");
            // Reached only when verification fails on a non-empty file. The rejected file stays on
            // disk until the next SaveAsync overwrites it with this empty store. An empty file
            // skips this branch, and parsing an empty string then fails into the catch below.
            _store = new MemoryStore();
            _loaded = true;
            return;
        }

        try
        {
            var json = System.Text.Encoding.UTF8.GetString(rawBytes);
            // A JSON literal null deserializes to null, which also falls back to an empty store.
            _store = JsonSerializer.Deserialize<MemoryStore>(json, JsonOptions) ?? new MemoryStore();
        }
        catch (Exception ex)
        {
            // Any deserialization failure yields an empty store and a warning, not an exception.
            _logger.LogWarning(ex, "Failed to deserialize user memory, starting fresh");
            _store = new MemoryStore();
        }

        _loaded = true;
        _logger.LogInformation(
            "User memory loaded: {FactCount} facts, {WorkspaceCount} workspaces",
            _store.Facts.Count(f => !f.SupersededAt.HasValue),
            _store.WorkspaceAccesses.Count);
    }

    /// <summary>
    /// Explicit save to disk.
    /// </summary>
    public async Task SaveAsync(CancellationToken ct = default)
    {
        _securityGuard.EnsureSecureDirectory(_storagePath);

        var factsPath = GetFactsPath();
        _securityGuard.ValidatePathSafety(factsPath, _storagePath);

        // Holds the guard's storage-directory lock across the write, the rename and the HMAC
        // write; it is released in the finally block even if a step throws.
        var lockHandle = await _securityGuard.AcquireLockAsync(_storagePath, ct);
        try
        {
            string json;
            lock (_stateLock)
            {
                // Serialized under _stateLock, so the JSON reflects one consistent state of the
                // fact list.
                json = JsonSerializer.Serialize(_store, JsonOptions);
            }
            var jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);

            // Exceeding the limit (51,200 bytes by default) is only logged; the file is still
            // written.
            if (jsonBytes.Length > _options.MaxFileSizeBytes)
            {
                _logger.LogWarning(
                    "User memory file size ({Size} bytes) exceeds limit ({Limit} bytes)",
                    jsonBytes.Length, _options.MaxFileSizeBytes);
            }

            // Atomic write: write to temp file, then rename
            var tempPath = factsPath + ".tmp";
            await FileIO.WriteAllBytesAsync(tempPath, jsonBytes, ct);
            // The temp file is written completely before it replaces facts.json, so readers see
            // either the old or the new full content.
            FileIO.MoveWithOverwrite(tempPath, factsPath);

            // Compute and persist HMAC integrity signature
            await _securityGuard.WriteHmacFileAsync(factsPath, jsonBytes, ct);
        }
        finally
        {
            lockHandle?.Dispose();
        }
    }

    // ──────────────────────────────────────────────
    // Diagnostics
    // ──────────────────────────────────────────────

    /// <summary>
    /// Validate storage health and security posture.
    /// </summary>
    public async Task<StorageDiagnostic> ValidateStorageAsync(CancellationToken ct = default)
    {
        var warnings = new List<string>();
        var isWritable = false;
        var integrityOk = true;
        // Always reported as false.
        const bool encryptionActive = false;

        // Check writability
        try
        {
            _securityGuard.EnsureSecureDirectory(_storagePath);
            // Writes and deletes a small probe file; any exception along the way marks storage as
            // not writable.
            var testFile = Path.Combine(_storagePath, ".write-test");
            await FileIO.WriteAllTextAsync(testFile, "test", ct);
            File.Delete(testFile);
            isWritable = true;
        }
        catch (Exception ex)
        {
            warnings.Add($"Storage not writable: {ex.Message}");
        }

        // Check permissions
        var permissionsOk = _securityGuard.ValidatePermissions(_storagePath);
        if (!permissionsOk)
        {
            warnings.Add("Storage directory permissions allow access by other users.");
        }

        // Verify HMAC integrity if file exists
        var factsPath = GetFactsPath();
        // With no facts file, integrity counts as verified.
        if (File.Exists(factsPath))
        {
            var rawBytes = await FileIO.ReadAllBytesAsync(factsPath, ct);
            // Unlike LoadAsync, an empty file is not exempted here, so a failed check is reported
            // even for zero bytes.
            integrityOk = await _securityGuard.VerifyFileHmacAsync(factsPath, rawBytes, ct);
            if (!integrityOk)
            {
                warnings.Add("HMAC integrity verification failed — data may be tampered.");
            }
        }

        // Counted from the cached store, which is empty until a load has happened.
        var activeFactCount = _store.Facts.Count(f => !f.SupersededAt.HasValue);
        var fileSize = File.Exists(factsPath) ? new FileInfo(factsPath).Length : 0L;

        // Check fact count against limits
        if (activeFactCount > _options.MaxFacts * 0.8)
        {
            // Strictly above 80%: with the default 1000 this warns from 801 active facts, while
            // CheckBounds logs from 800.
            warnings.Add($"Approaching fact limit: {activeFactCount}/{_options.MaxFacts}");
        }

        return new StorageDiagnostic
        {
            IsWritable = isWritable,
            PermissionsCorrect = permissionsOk,
            IntegrityVerified = integrityOk,
            EncryptionActive = encryptionActive,
            FactCount = activeFactCount,
            FileSizeBytes = fileSize,
            Warnings = warnings
        };
    }

    /// <summary>
    /// The single JSON file holding profile, facts, workspace accesses and preferences.
    /// </summary>
    private string GetFactsPath() =>
        Path.Combine(_storagePath, "facts.json");

    // ──────────────────────────────────────────────
    // Capacity enforcement
    // ──────────────────────────────────────────────

    private MemoryWriteResult? CheckBounds(string sourceWorkspace)
    {
        // Limits are checked in order (session calls, total active facts, active facts from this
        // workspace), and the first one hit is returned.
        if (_sessionRememberCount >= _options.MaxRememberCallsPerSession)
        {
            return MemoryWriteResult.Fail(
                MemoryWriteError.CapacityExceeded,
                $"Session limit reached ({_options.MaxRememberCallsPerSession} remember calls). " +
                "Try again in the next session.");
        }

        var activeFactCount = _store.Facts.Count(f => !f.SupersededAt.HasValue);

        if (activeFactCount >= _options.MaxFacts)
        {
            return MemoryWriteResult.Fail(
                MemoryWriteError.CapacityExceeded,
                $"Memory is full ({_options.MaxFacts} facts). Forget some facts to make room.");
        }

        // Only active facts count, and workspaces are compared case-insensitively, so forgetting
        // facts frees room in both limits.
        var workspaceFactCount = _store.Facts.Count(f =>
            !f.SupersededAt.HasValue &&
            f.Source.Equals(sourceWorkspace, StringComparison.OrdinalIgnoreCase));

        if (workspaceFactCount >= _options.MaxFactsPerWorkspace)
        {
            return MemoryWriteResult.Fail(
                MemoryWriteError.CapacityExceeded,
                $"Workspace fact limit reached ({_options.MaxFactsPerWorkspace}). " +
                "Forget some facts from this workspace.");
        }

        // Warn in logs if approaching limit
        if (activeFactCount >= _options.MaxFacts * 0.8)
        {
            // The percentage is truncated, so 999 of 1000 logs 99%.
            _logger.LogWarning(
                "User memory at {Percent}% capacity ({Count}/{Max})",
                (int)(activeFactCount * 100.0 / _options.MaxFacts), activeFactCount, _options.MaxFacts);
        }

        // Null means the write may go ahead.
        return null; // Bounds OK
    }

    // ──────────────────────────────────────────────
    // Private nested types
    // ──────────────────────────────────────────────

    private sealed class MemoryStore
    {
        /// <summary>
        /// Snake_case names fix the on-disk format. The initializers keep the collections non-null
        /// when the JSON omits a property.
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
}
