using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Security;

/// <summary>
/// Hardening for a private data directory: owner-only permissions, no symlinked directory or
/// files, a cross-process lock file, and an HMAC signature beside each protected file
/// ("&lt;file&gt;.hmac") so an edit made outside the program is detected.
/// </summary>
public sealed class FileSecurityGuard
{
    private const string LockFileName = ".lock";
    private static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(10);

    private readonly ILogger _logger;
    private readonly Lazy<byte[]> _key;

    public FileSecurityGuard(ILogger logger, Func<byte[]> keyFactory)
    {
        _logger = logger;
        _key = new Lazy<byte[]>(keyFactory ?? throw new ArgumentNullException(nameof(keyFactory)));
    }

    /// <summary>Creates the directory if needed, refuses a symlinked one and restricts it to the owner.</summary>
    public void EnsureSecureDirectory(string directory)
    {
        var info = Directory.CreateDirectory(directory);
        if (info.LinkTarget != null)
            throw new UnauthorizedAccessException($"Storage directory '{directory}' is a symbolic link.");
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(directory, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    /// <summary>False when group or other users can access the directory.</summary>
    public bool ValidatePermissions(string directory)
    {
        if (OperatingSystem.IsWindows())
            return true;
        const UnixFileMode others = UnixFileMode.GroupRead | UnixFileMode.GroupWrite | UnixFileMode.GroupExecute
            | UnixFileMode.OtherRead | UnixFileMode.OtherWrite | UnixFileMode.OtherExecute;
        return Directory.Exists(directory) && (File.GetUnixFileMode(directory) & others) == 0;
    }

    /// <summary>Throws when the file is a link or resolves outside the storage root.</summary>
    public void ValidatePathSafety(string filePath, string rootPath)
    {
        if (File.Exists(filePath) && new FileInfo(filePath).LinkTarget != null)
            throw new UnauthorizedAccessException($"'{filePath}' is a symbolic link.");
        if (!CanonicalPath.IsContainedWithin(filePath, rootPath))
            throw new UnauthorizedAccessException($"'{filePath}' lies outside '{rootPath}'.");
    }

    /// <summary>Removes a lock file left behind by a process that ended while holding it.</summary>
    public void CleanupOrphanedLocks(string directory)
    {
        var path = Path.Combine(directory, LockFileName);
        if (!File.Exists(path))
            return;
        try
        {
            // Opening exclusively succeeds only when no live process holds the lock.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            File.Delete(path);
            _logger?.LogDebug("Removed orphaned lock {Path}", path);
        }
        catch (IOException)
        {
            // Held by a live process: leave it.
        }
    }

    /// <summary>Takes the directory's exclusive lock; dispose the handle to release it.</summary>
    public async Task<IDisposable> AcquireLockAsync(string directory, CancellationToken ct = default)
    {
        var path = Path.Combine(directory, LockFileName);
        var deadline = DateTime.UtcNow + LockTimeout;
        while (true)
        {
            try
            {
                return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
            }
            catch (IOException) when (DateTime.UtcNow < deadline)
            {
                await Task.Delay(50, ct).ConfigureAwait(false);
            }
        }
    }

    public async Task WriteHmacFileAsync(string filePath, byte[] content, CancellationToken ct = default)
    {
        var tempPath = filePath + ".hmac.tmp";
        await FileIO.WriteAllTextAsync(tempPath, Convert.ToHexString(ComputeHmac(content)), ct).ConfigureAwait(false);
        FileIO.MoveWithOverwrite(tempPath, filePath + ".hmac");
    }

    /// <summary>True when the signature beside the file matches the content.</summary>
    public async Task<bool> VerifyFileHmacAsync(string filePath, byte[] content, CancellationToken ct = default)
    {
        var hmacPath = filePath + ".hmac";
        if (!File.Exists(hmacPath))
            return false;
        try
        {
            var stored = Convert.FromHexString((await File.ReadAllTextAsync(hmacPath, ct).ConfigureAwait(false)).Trim());
            return CryptographicOperations.FixedTimeEquals(stored, ComputeHmac(content));
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private byte[] ComputeHmac(byte[] content) => HMACSHA256.HashData(_key.Value, content);
}
