/*
 * Keeps a lock-guarded, in-memory list of directories the user has allowed, and answers whether a
 * given path lies inside one of them. A registration is either session-only or persistent. Only
 * persistent entries are written to a JSON file under the root path, and InitializeAsync reads
 * them back. With the parameterless constructor nothing is ever loaded or saved. Each save writes
 * only the persistent entries currently in memory, replacing the whole file, so InitializeAsync
 * should run before any persistent registration. Name, type and the .context flag are re-detected
 * from the directory's files both at registration and at load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Workspace.Polyfills;

namespace IF.AI.Assistant.Workspace;

/// <summary>
/// Manages registration of external workspaces with tiered consent model.
/// </summary>
public sealed class ExternalWorkspaceManager : IExternalWorkspaceManager
{
    /// <summary>
    /// Null means in-memory only: LoadPersistedWorkspacesAsync and SavePersistedWorkspacesAsync
    /// both return at once.
    /// </summary>
    private readonly string? _persistencePath;
    /// <summary>
    /// Every read or change of this list happens inside lock (_lock); SavePersistedWorkspacesAsync
    /// copies it under the lock and does its file I/O after the lock is released.
    /// </summary>
    private readonly List<ExternalWorkspace> _registeredWorkspaces = new();
    private readonly object _lock = new();
    /// <summary>
    /// Set only after loading returns; an I/O error thrown by the load leaves it false, so the next
    /// call retries, while a JsonException is swallowed inside the load and still counts as
    /// initialized.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Creates a new ExternalWorkspaceManager with in-memory only persistence.
    /// </summary>
    public ExternalWorkspaceManager()
    {
        _persistencePath = null;
    }

    /// <summary>
    /// Creates a new ExternalWorkspaceManager with Global persistence.
    /// </summary>
    /// <param name="rootPath">The ~/.ifa/ root path (~ will be expanded).</param>
    public ExternalWorkspaceManager(string rootPath)
    {
        if (string.IsNullOrWhiteSpace(rootPath))
        {
            throw new ArgumentException("Root path cannot be empty", nameof(rootPath));
        }

        // For example, "~/.ifa" becomes "<user profile>/.ifa", giving "<user
        // profile>/.ifa/global/allowed-paths.json".
        var expandedRoot = ExpandPath(rootPath);
        _persistencePath = Path.Combine(expandedRoot, "global", "allowed-paths.json");
    }

    /// <inheritdoc />
    public IReadOnlyList<ExternalWorkspace> RegisteredWorkspaces
    {
        get
        {
            lock (_lock)
            {
                // Returns a copy, so callers can enumerate it while other threads register or
                // remove entries.
                return _registeredWorkspaces.ToList();
            }
        }
    }

    /// <inheritdoc />
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        if (_initialized) return;

        await LoadPersistedWorkspacesAsync(ct);
        _initialized = true;
    }

    /// <inheritdoc />
    public async Task<ExternalWorkspace> RegisterAsync(
        string path,
        string? alias = null,
        PathConsentLevel consentLevel = PathConsentLevel.SessionOnly,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("Path cannot be empty", nameof(path));
        }

        // Relative input resolves against the current directory; the result is what is stored and
        // later compared case-insensitively.
        var absolutePath = Path.GetFullPath(path);

        // Validate path exists
        if (!Directory.Exists(absolutePath))
        {
            throw new DirectoryNotFoundException($"Directory not found: {absolutePath}");
        }

        ExternalWorkspace workspace;

        lock (_lock)
        {
            // Check for existing registration
            var existing = _registeredWorkspaces.FirstOrDefault(w =>
                string.Equals(w.Path, absolutePath, StringComparison.OrdinalIgnoreCase) ||
                (alias != null && string.Equals(w.Alias, alias, StringComparison.OrdinalIgnoreCase)));

            if (existing != null)
            {
                // Found by alias but pointing elsewhere: registering "/b" with alias "x" when "x"
                // already names "/a" throws here.
                if (!string.Equals(existing.Path, absolutePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"Alias '{alias}' is already used by another workspace");
                }

                // Same path: the existing entry is returned unchanged, ignoring a new alias,
                // unless this call upgrades a session entry to persistent.
                if (consentLevel != PathConsentLevel.Persistent ||
                    existing.ConsentLevel == PathConsentLevel.Persistent)
                {
                    return existing; // Already registered
                }

                // A session entry for the same path is replaced below by a persistent one.
                _registeredWorkspaces.Remove(existing);
                // The upgrade keeps the old alias when the caller passes none.
                alias ??= existing.Alias;
            }

            var name = DetectWorkspaceName(absolutePath);
            var workspaceType = DetectWorkspaceType(absolutePath);

            workspace = new ExternalWorkspace
            {
                Path = absolutePath,
                Alias = alias,
                Name = name,
                Type = workspaceType,
                HasContext = Directory.Exists(Path.Combine(absolutePath, ".context")),
                RegisteredAt = DateTimeOffset.UtcNow,
                ConsentLevel = consentLevel
            };

            _registeredWorkspaces.Add(workspace);
        }

        // Persist permanent registrations
        if (consentLevel == PathConsentLevel.Persistent)
        {
            // Runs after the lock is released; SavePersistedWorkspacesAsync takes the lock again
            // to copy the list.
            await SavePersistedWorkspacesAsync(ct);
        }

        return workspace;
    }

    /// <inheritdoc />
    public async Task<bool> UnregisterAsync(string pathOrAlias, CancellationToken ct = default)
    {
        bool removed;
        bool wasPermanent;

        lock (_lock)
        {
            // FindWorkspace reads the list without locking, so it is only called from inside this
            // lock.
            var workspace = FindWorkspace(pathOrAlias);
            if (workspace == null)
            {
                return false;
            }

            wasPermanent = workspace.ConsentLevel == PathConsentLevel.Persistent;
            removed = _registeredWorkspaces.Remove(workspace);
        }

        // Removing a session-only entry changes nothing on disk, so no write is needed.
        if (removed && wasPermanent)
        {
            await SavePersistedWorkspacesAsync(ct);
        }

        return removed;
    }

    /// <inheritdoc />
    public bool IsPathAllowed(string absolutePath)
    {
        // GetFullPath collapses "..", so "/ws/../etc" is checked as "/etc" and does not pass as
        // lying under "/ws".
        var normalizedPath = Path.GetFullPath(absolutePath);

        lock (_lock)
        {
            return _registeredWorkspaces.Any(w =>
                IsSameOrUnder(normalizedPath, w.Path));
        }
    }

    private static bool IsSameOrUnder(string path, string root)
    {
        // A plain prefix test is not enough: with root "/a/b", the path "/a/bc" passes StartsWith
        // but fails below because the next character is 'c'; "/a/b/c" passes.
        if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return false;
        if (path.Length == root.Length) return true;

        var last = root[root.Length - 1];
        // A root that already ends in a separator, such as "/", allows every path that starts with
        // it.
        if (last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar) return true;

        var next = path[root.Length];
        return next == Path.DirectorySeparatorChar || next == Path.AltDirectorySeparatorChar;
    }

    private async Task LoadPersistedWorkspacesAsync(CancellationToken ct)
    {
        // A missing file simply means nothing has been persisted yet.
        if (_persistencePath == null || !File.Exists(_persistencePath))
        {
            return;
        }

        try
        {
            var json = await Polyfill.ReadAllTextAsync(_persistencePath, ct);
            var registry = JsonSerializer.Deserialize<AllowedWorkspacesRegistry>(json, JsonOptions);

            if (registry?.Workspaces == null) return;

            lock (_lock)
            {
                foreach (var stored in registry.Workspaces)
                {
                    // Entries whose directory no longer exists are skipped, and they disappear
                    // from the file at the next save.
                    if (Directory.Exists(stored.Path))
                    {
                        var workspace = new ExternalWorkspace
                        {
                            Path = stored.Path,
                            Alias = stored.Alias,
                            Name = DetectWorkspaceName(stored.Path),
                            Type = DetectWorkspaceType(stored.Path),
                            HasContext = Directory.Exists(Path.Combine(stored.Path, ".context")),
                            RegisteredAt = stored.RegisteredAt,
                            ConsentLevel = PathConsentLevel.Persistent
                        };

                        // Loaded entries are always persistent; entries already in memory are not
                        // checked for duplicates.
                        _registeredWorkspaces.Add(workspace);
                    }
                }
            }
        }
        catch (JsonException)
        {
            // Corrupted file - will be recreated on next save
        }
    }

    private async Task SavePersistedWorkspacesAsync(CancellationToken ct)
    {
        if (_persistencePath == null) return;

        List<StoredWorkspace> permanentWorkspaces;
        lock (_lock)
        {
            // Only persistent entries are written; name, type and HasContext are left out because
            // loading re-detects them.
            permanentWorkspaces = _registeredWorkspaces
                .Where(w => w.ConsentLevel == PathConsentLevel.Persistent)
                .Select(w => new StoredWorkspace
                {
                    Path = w.Path,
                    Alias = w.Alias,
                    RegisteredAt = w.RegisteredAt
                })
                .ToList();
        }

        var registry = new AllowedWorkspacesRegistry { Workspaces = permanentWorkspaces };
        var json = JsonSerializer.Serialize(registry, JsonOptions);

        var directory = Path.GetDirectoryName(_persistencePath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            // The global folder may not exist on first save.
            Directory.CreateDirectory(directory);
        }

        // Overwrites the whole file with the current persistent set.
        await Polyfill.WriteAllTextAsync(_persistencePath, json, ct);
    }

    /// <summary>
    /// Lookup order is alias, then detected name, then path. A workspace whose name is "api" is
    /// therefore found by "api" before any path is tried. A relative path never matches and returns
    /// null.
    /// </summary>
    private ExternalWorkspace? FindWorkspace(string pathOrAlias)
    {
        // First try alias
        var byAlias = _registeredWorkspaces.FirstOrDefault(w =>
            string.Equals(w.Alias, pathOrAlias, StringComparison.OrdinalIgnoreCase));
        if (byAlias != null) return byAlias;

        // Then try workspace name
        var byName = _registeredWorkspaces.FirstOrDefault(w =>
            string.Equals(w.Name, pathOrAlias, StringComparison.OrdinalIgnoreCase));
        if (byName != null) return byName;

        // Finally try path (absolute or relative)
        if (Path.IsPathRooted(pathOrAlias))
        {
            var normalizedPath = Path.GetFullPath(pathOrAlias);
            return _registeredWorkspaces.FirstOrDefault(w =>
                string.Equals(w.Path, normalizedPath, StringComparison.OrdinalIgnoreCase));
        }

        return null;
    }

    /// <summary>
    /// Only a single .sln gives the name; with two or more it falls through. The package.json regex
    /// takes the first "name": "..." pair anywhere in the file. Read errors fall back to the
    /// directory name.
    /// </summary>
    private static string DetectWorkspaceName(string path)
    {
        // Try to detect from common project files
        var slnFiles = Directory.GetFiles(path, "*.sln");
        if (slnFiles.Length == 1)
        {
            return Path.GetFileNameWithoutExtension(slnFiles[0]);
        }

        var packageJson = Path.Combine(path, "package.json");
        if (File.Exists(packageJson))
        {
            try
            {
                var content = File.ReadAllText(packageJson);
                var match = System.Text.RegularExpressions.Regex.Match(
                    content, @"""name""\s*:\s*""([^""]+)""");
                if (match.Success) return match.Groups[1].Value;
            }
            catch
            {
                // Fallback to directory name
            }
        }

        // Default to directory name
        return new DirectoryInfo(path).Name;
    }

    /// <summary>
    /// Both branches test markers in the same order: .sln, .csproj, package.json, then
    /// pyproject.toml or setup.py. A .git folder only changes the fallback from Folder to Git.
    /// </summary>
    private static WorkspaceType DetectWorkspaceType(string path)
    {
        if (Directory.Exists(Path.Combine(path, ".git")))
        {
            if (Directory.GetFiles(path, "*.sln").Length > 0)
                return WorkspaceType.DotNetSolution;
            if (Directory.GetFiles(path, "*.csproj").Length > 0)
                return WorkspaceType.DotNetProject;
            if (File.Exists(Path.Combine(path, "package.json")))
                return WorkspaceType.Node;
            if (File.Exists(Path.Combine(path, "pyproject.toml")) ||
                File.Exists(Path.Combine(path, "setup.py")))
                return WorkspaceType.Python;

            return WorkspaceType.Git;
        }

        // No git - just a folder
        if (Directory.GetFiles(path, "*.sln").Any())
            return WorkspaceType.DotNetSolution;
        if (Directory.GetFiles(path, "*.csproj").Any())
            return WorkspaceType.DotNetProject;
        if (File.Exists(Path.Combine(path, "package.json")))
            return WorkspaceType.Node;
        if (File.Exists(Path.Combine(path, "pyproject.toml")) ||
            File.Exists(Path.Combine(path, "setup.py")))
            return WorkspaceType.Python;

        return WorkspaceType.Folder;
    }

    /// <summary>
    /// Only "~/" and "~\" are expanded; any other input, including a bare "~", is resolved against
    /// the current directory.
    /// </summary>
    private static string ExpandPath(string path)
    {
        if (path.StartsWith("~/") || path.StartsWith("~\\"))
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                path.Substring(2));
        }

        return Path.GetFullPath(path);
    }

    /// <summary>
    /// Shared by load and save, so the camelCase property names match in both directions.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// File shape: {"workspaces":[{"path":..,"alias":..,"registeredAt":..}]}.
    /// </summary>
    private sealed class AllowedWorkspacesRegistry
    {
        public List<StoredWorkspace> Workspaces { get; set; } = new();
    }

    private sealed class StoredWorkspace
    {
        public required string Path { get; set; }
        public string? Alias { get; set; }
        public DateTimeOffset RegisteredAt { get; set; }
    }
}
