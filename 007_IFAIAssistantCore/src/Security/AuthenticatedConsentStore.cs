using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Security;

/// <summary>
/// Consent grants keyed by scope and content hash, stored as JSON with an HMAC over the grants,
/// so a grant added or altered by editing the file does not verify and is ignored.
/// </summary>
public sealed class AuthenticatedConsentStore
{
    private readonly string _path;
    private readonly byte[] _key;
    private readonly ILogger? _logger;
    private readonly object _gate = new();
    private List<ConsentGrant> _grants = [];

    public AuthenticatedConsentStore(string path, byte[] key, ILogger? logger = null)
    {
        _path = path ?? throw new ArgumentNullException(nameof(path));
        _key = key ?? throw new ArgumentNullException(nameof(key));
        _logger = logger;
    }

    /// <summary>Reads the file; a missing file is empty, a file that fails verification is discarded.</summary>
    public void Load()
    {
        lock (_gate)
        {
            if (!File.Exists(_path))
            {
                _grants = [];
                return;
            }

            var file = JsonSerializer.Deserialize<StoreFile>(File.ReadAllText(_path));
            var grants = file?.Grants ?? [];
            if (file?.Mac is null || !CryptographicOperations.FixedTimeEquals(Convert.FromHexString(file.Mac), Sign(grants)))
            {
                _logger?.LogWarning("Consent store {Path} failed verification; its grants are ignored", _path);
                grants = [];
            }
            _grants = grants;
        }
    }

    public bool HasValidGrant(string scope, string contentHash, DateTimeOffset now)
    {
        lock (_gate)
        {
            return _grants.Any(g => g.Scope == scope && g.ContentHash == contentHash && g.ExpiresAt > now);
        }
    }

    /// <summary>Stores a grant for the scope and hash, replacing that scope's earlier grants, and saves.</summary>
    public void Grant(string scope, string contentHash, DateTimeOffset expiresAt)
    {
        lock (_gate)
        {
            _grants.RemoveAll(g => g.Scope == scope);
            _grants.Add(new ConsentGrant(scope, contentHash, expiresAt));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            var tempPath = _path + ".tmp";
            File.WriteAllText(tempPath, JsonSerializer.Serialize(new StoreFile(_grants, Convert.ToHexString(Sign(_grants)))));
            File.Move(tempPath, _path, overwrite: true);
        }
    }

    private byte[] Sign(List<ConsentGrant> grants) =>
        HMACSHA256.HashData(_key, Encoding.UTF8.GetBytes(JsonSerializer.Serialize(grants)));

    private sealed record ConsentGrant(string Scope, string ContentHash, DateTimeOffset ExpiresAt);

    private sealed record StoreFile(List<ConsentGrant>? Grants, string? Mac);
}
