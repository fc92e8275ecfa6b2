/*
 * Stores each workspace's consent as a record with its normalized path, the rules hash it was
 * given for, and its grant and expiry times. The records live in memory and are read from, or
 * replaced in, a JSON file whose bytes are signed through the FileSecurityGuard. LoadAsync fills
 * the list from disk. Grant and revoke change the list under a lock and then rewrite the whole
 * file and its signature.
 */
using System.Text;
using System.Text.Json;
using IF.AI.Assistant.Abstractions.Memory;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Security;

/// <summary>
/// Workspaces the user allowed to write user-scope memory, kept in "consents.json" with an HMAC
/// signature; a grant lapses after the TTL and records the hash of the rules it was given for.
/// </summary>
public sealed class ConsentRegistry
{
    private readonly string _path;
    private readonly ILogger _logger;
    private readonly FileSecurityGuard _guard;
    private readonly TimeSpan _ttl;
    private readonly object _gate = new();
    /// <summary>
    /// Guarded by _gate; LoadAsync replaces the whole list, while grant and revoke edit it in
    /// place.
    /// </summary>
    private List<WorkspaceConsent> _consents = [];

    public ConsentRegistry(string storagePath, ILogger logger, FileSecurityGuard guard, TimeSpan ttl)
    {
        _path = Path.Combine(storagePath, "consents.json");
        _logger = logger;
        _guard = guard ?? throw new ArgumentNullException(nameof(guard));
        _ttl = ttl;
    }

    /// <summary>Reads the grants; a file whose signature does not match is ignored.</summary>
    public async Task LoadAsync(CancellationToken ct = default)
    {
        if (!File.Exists(_path))
            return;
        var bytes = await FileIO.ReadAllBytesAsync(_path, ct).ConfigureAwait(false);
        // A missing or non-matching signature leaves the in-memory list as it was, so earlier
        // grants are neither added nor cleared.
        if (!await _guard.VerifyFileHmacAsync(_path, bytes, ct).ConfigureAwait(false))
        {
            _logger?.LogError("ConsentIntegrityFailure: consent file signature does not match; no consents loaded");
            return;
        }
        // A file holding the JSON literal null gives an empty list rather than a null one.
        var consents = JsonSerializer.Deserialize<List<WorkspaceConsent>>(bytes) ?? [];
        lock (_gate)
            _consents = consents;
    }

    /// <summary>
    /// Expiry is compared against the current UTC time on each call, so a grant lapses without any
    /// write.
    /// </summary>
    public bool HasConsent(string workspacePath) => Find(workspacePath) is { } c && c.ExpiresAt > DateTimeOffset.UtcNow;

    /// <summary>True when the consent was given for exactly these rules.</summary>
    public bool ValidateRulesHash(string workspacePath, string rulesHash) =>
        string.Equals(Find(workspacePath)?.RulesHash, rulesHash, StringComparison.Ordinal);

    public Task GrantConsentAsync(string workspacePath, string? rulesHash, CancellationToken ct = default)
    {
        var now = DateTimeOffset.UtcNow;
        lock (_gate)
        {
            // Removing every match first keeps at most one record per normalized path, so a repeat
            // grant renews the TTL and replaces the rules hash.
            _consents.RemoveAll(c => Same(c.WorkspacePath, workspacePath));
            // Adding a very large TTL to now throws ArgumentOutOfRangeException before anything is
            // saved.
            _consents.Add(new WorkspaceConsent(Normalize(workspacePath), rulesHash, now, now + _ttl));
        }
        return SaveAsync(ct);
    }

    public Task RevokeConsentAsync(string workspacePath, CancellationToken ct = default)
    {
        lock (_gate)
            _consents.RemoveAll(c => Same(c.WorkspacePath, workspacePath));
        return SaveAsync(ct);
    }

    /// <summary>The grants that have not lapsed.</summary>
    public IReadOnlyList<WorkspaceConsent> GetConsentedWorkspaces()
    {
        lock (_gate)
            return _consents.Where(c => c.ExpiresAt > DateTimeOffset.UtcNow).ToList();
    }

    private async Task SaveAsync(CancellationToken ct)
    {
        byte[] bytes;
        // The snapshot is taken under the lock, but the disk writes happen outside it.
        lock (_gate)
            bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(_consents));
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        var tempPath = _path + ".tmp";
        // The data goes to a temporary file and is then moved over the real one. The signature of
        // the same bytes is written last.
        await FileIO.WriteAllBytesAsync(tempPath, bytes, ct).ConfigureAwait(false);
        FileIO.MoveWithOverwrite(tempPath, _path);
        await _guard.WriteHmacFileAsync(_path, bytes, ct).ConfigureAwait(false);
    }

    private WorkspaceConsent? Find(string workspacePath)
    {
        lock (_gate)
            return _consents.FirstOrDefault(c => Same(c.WorkspacePath, workspacePath));
    }

    /// <summary>
    /// Paths are made absolute, lose trailing separators and are compared case-insensitively, so
    /// "C:\Work\" and "c:\work" are the same workspace.
    /// </summary>
    private static bool Same(string a, string b) => string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);

    private static string Normalize(string path) =>
        string.IsNullOrEmpty(path) ? string.Empty : Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
}
