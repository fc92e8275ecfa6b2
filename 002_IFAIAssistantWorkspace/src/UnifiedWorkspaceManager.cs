/*
 * Keeps an in-memory registry of three workspace lists and mirrors it to JSON files under the
 * expanded root's "global" folder and each internal workspace's own folder. External workspaces
 * are existing directories registered by path. Internal workspaces are folders created under
 * "workspaces". Reference workspaces are entries taken from the other two lists and kept by Id.
 * InitializeAsync must run first: it loads externals and internals, creates the default internal
 * workspace if none is marked default, and then resolves reference Ids against the loaded lists.
 * Every list change happens under one lock. Snapshots are taken inside it and the JSON is written
 * after it is released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Core.Security;
using IF.AI.Assistant.Abstractions.FileSystem;
using Polyfills;

namespace IF.AI.Assistant.Workspace;

/// <summary>
/// Unified workspace manager supporting both external and internal workspaces.
/// External workspaces are local project directories registered by path.
/// Internal workspaces are isolated directories managed by the assistant.
/// </summary>
public sealed class UnifiedWorkspaceManager : IUnifiedWorkspaceManager
{
    /// <summary>
    /// Kept so GetWorkingDirectory can hand the same options to each LocalWorkingDirectory it
    /// creates.
    /// </summary>
    private readonly WorkingDirectoryOptions _options;
    /// <summary>
    /// Absolute root after "~" expansion. Every registry file and internal workspace folder is
    /// placed beneath it.
    /// </summary>
    private readonly string _rootPath;
    /// <summary>
    /// Holds both persistent and session-only registrations. SaveExternalWorkspacesAsync writes
    /// only the persistent ones.
    /// </summary>
    private readonly List<UnifiedWorkspace> _externalWorkspaces = new();
    /// <summary>
    /// Ids in this list are what UpdateInternalRegistryAsync writes. Each entry's details are
    /// stored separately in its own workspace.json.
    /// </summary>
    private readonly List<UnifiedWorkspace> _internalWorkspaces = new();
    // Reference workspaces - read-only access to a shared external
    // directory by multiple internal workspaces.
    private readonly List<UnifiedWorkspace> _referenceWorkspaces = new();
    /// <summary>
    /// Fixed at construction as "&lt;root&gt;/global/reference-workspaces.json". It holds only Ids,
    /// which are resolved again on load.
    /// </summary>
    private readonly string _referenceWorkspacesFile;
    /// <summary>
    /// Guards all three lists. Because C# locks are reentrant, FindWorkspace can take it again
    /// while LoadReferenceWorkspacesAsync already holds it.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Set only after every initialization step succeeds. If a step throws, it stays false and a
    /// later call runs the whole sequence again.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Shared by every load and save, so property names in all four JSON files are camelCase, such
    /// as "workspaceIds", "path" and "registeredAt".
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Does no IO. Directories and registries are touched only once InitializeAsync is called.
    /// </summary>
    public UnifiedWorkspaceManager(WorkingDirectoryOptions options)
    {
        // Null options fail here rather than later inside ExpandPath.
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // The root is expanded once, so a relative RootPath is fixed against the current directory
        // at construction time.
        _rootPath = ExpandPath(_options.RootPath);
        // Built here rather than in each method, because the reference load and save share this
        // path.
        _referenceWorkspacesFile = Path.Combine(_rootPath, "global", "reference-workspaces.json");
    }

    /// <summary>
    /// Each call builds a new LocalWorkingDirectory for the "default" context, whatever workspaces
    /// are registered.
    /// </summary>
    public IWorkingDirectory GetWorkingDirectory()
    {
        // Return a LocalWorkingDirectory for the default workspace context
        return new LocalWorkingDirectory(_options, "default");
    }

    /// <summary>
    /// Gets all configured reference workspaces.
    /// </summary>
    public IReadOnlyList<UnifiedWorkspace> ReferenceWorkspaces
    {
        // Callers get a new list under the lock, so they can enumerate it while other threads add
        // or remove references.
        get
        {
            lock (_lock)
            {
                return _referenceWorkspaces.ToList();
            }
        }
    }

    #region Initialization

    /// <summary>
    /// The order matters. The reference load comes last because FindWorkspace can only resolve
    /// stored Ids once the external and internal lists are filled.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // A plain flag check without the lock. A second call after a successful first one returns
        // immediately.
        if (_initialized) return;

        // Ensure root directory exists
        Directory.CreateDirectory(_rootPath);
        // The parent of every internal workspace folder, including "default".
        Directory.CreateDirectory(Path.Combine(_rootPath, "workspaces"));
        // The home of the external, internal and reference registry files, which later writes
        // expect to exist.
        Directory.CreateDirectory(Path.Combine(_rootPath, "global"));

        // Load external workspaces registry
        await LoadExternalWorkspacesAsync(ct);

        // Load internal workspaces registry
        await LoadInternalWorkspacesAsync(ct);

        // Ensure default internal workspace exists
        await EnsureDefaultInternalWorkspaceAsync(ct);

        // Load persistent reference-workspace list.
        await LoadReferenceWorkspacesAsync(ct);

        // Cleanup legacy state file (no longer used - workspace selection is session-scoped)
        try
        {
            // Only an IOException is swallowed here. Other failures from Exists or Delete
            // propagate out of InitializeAsync before _initialized is set.
            var legacyStatePath = Path.Combine(_rootPath, "global", "current-workspace.json");
            if (File.Exists(legacyStatePath))
                File.Delete(legacyStatePath);
        }
        catch (IOException) { }

        // Marks initialization complete only now, after all loads and the default workspace
        // creation have run without throwing.
        _initialized = true;
    }

    /// <summary>
    /// Completes synchronously. It wraps the same snapshot that ListAll returns.
    /// </summary>
    public Task<IReadOnlyList<UnifiedWorkspace>> ListAllAsync(CancellationToken ct = default)
    {
        return Task.FromResult(ListAll());
    }

    /// <summary>
    /// Reference workspaces are not added separately, because each one is also an entry in one of
    /// these two lists.
    /// </summary>
    public IReadOnlyList<UnifiedWorkspace> ListAll()
    {
        lock (_lock)
        {
            // Externals come first and internals second. The result is a copy, so later
            // registrations do not show up in it.
            return _externalWorkspaces.Concat(_internalWorkspaces).ToList();
        }
    }

    #endregion


    #region External Workspaces

    /// <summary>
    /// Registering an existing path returns the existing record unchanged, so a different alias or
    /// consent level passed on a repeat call is ignored.
    /// </summary>
    public async Task<UnifiedWorkspace> RegisterExternalAsync(
        string path,
        string? alias = null,
        PathConsentLevel consentLevel = PathConsentLevel.Persistent,
        CancellationToken ct = default)
    {
        // Null, empty and whitespace-only paths are rejected before GetFullPath can throw its own
        // exception.
        if (string.IsNullOrWhiteSpace(path))
            throw new ArgumentException("Path cannot be empty", nameof(path));

        // Relative input is resolved against the current directory. The resolved form is what gets
        // stored, hashed into the Id and compared for duplicates.
        var absolutePath = Path.GetFullPath(path);

        // Only directories that exist can be registered, so the name and type detection below
        // always have something to inspect.
        if (!Directory.Exists(absolutePath))
            throw new DirectoryNotFoundException($"Directory not found: {absolutePath}");

        // Assigned inside the lock and read after it, so the save can run without holding the
        // lock.
        UnifiedWorkspace workspace;
        // The duplicate check and the Add happen under one lock, so two concurrent registrations
        // of the same path cannot both be added.
        lock (_lock)
        {
            // Check for duplicate
            var existing = _externalWorkspaces.FirstOrDefault(w =>
                string.Equals(w.Path, absolutePath, StringComparison.OrdinalIgnoreCase) ||
                (alias != null && string.Equals(w.Alias, alias, StringComparison.OrdinalIgnoreCase)));

            // The first entry that matches either the path or the alias decides the outcome. An
            // alias held by a different path throws, while a path match falls through to return
            // the existing entry.
            if (existing != null && !string.Equals(existing.Path, absolutePath, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"Alias '{alias}' is already used by another workspace");

            // For example, registering "C:\repo" again, with any alias or none, returns the record
            // created the first time.
            if (existing != null)
                return existing;

            // The Id depends only on the path. The same directory therefore gets the same Id after
            // a restart, which keeps stored reference Ids valid.
            workspace = new UnifiedWorkspace
            {
                Id = GenerateExternalId(absolutePath),
                Name = DetectWorkspaceName(absolutePath),
                Path = absolutePath,
                Kind = WorkspaceKind.External,
                Alias = alias,
                Type = DetectWorkspaceType(absolutePath),
                HasContext = Directory.Exists(Path.Combine(absolutePath, ".context")),
                CreatedAt = DateTimeOffset.UtcNow,
                ConsentLevel = consentLevel
            };

            // The workspace is visible to path checks immediately, even before any save.
            _externalWorkspaces.Add(workspace);
        }

        // Session-only registrations live in memory only and disappear when the process ends.
        if (consentLevel == PathConsentLevel.Persistent)
        {
            // Rewrites the whole external registry from a snapshot of every persistent entry, not
            // just the one added here.
            await SaveExternalWorkspacesAsync(ct);
        }

        // The same instance now sits in _externalWorkspaces, so callers and the list share it.
        return workspace;
    }

    /// <summary>
    /// Matches the detected Name, the Alias or the stored absolute Path, but not the Id. Path
    /// matching compares raw strings, so a relative form of the path will not be found.
    /// </summary>
    public async Task<bool> UnregisterExternalAsync(string nameOrAliasOrPath, CancellationToken ct = default)
    {
        // These three flags carry decisions made under the lock out to the saves that run after
        // it.
        bool removed;
        // Taken from the entry being removed, because a session-only entry never appeared in the
        // file.
        bool shouldSave;
        bool referenceRemoved;
        // The lookup, removal and reference cleanup share one lock, so no reader sees a reference
        // whose external entry is already gone.
        lock (_lock)
        {
            var workspace = _externalWorkspaces.FirstOrDefault(w =>
                string.Equals(w.Name, nameOrAliasOrPath, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Alias, nameOrAliasOrPath, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Path, nameOrAliasOrPath, StringComparison.OrdinalIgnoreCase));

            // Returns false when nothing matches, with no file writes.
            if (workspace == null)
                return false;

            shouldSave = workspace.ConsentLevel == PathConsentLevel.Persistent;
            removed = _externalWorkspaces.Remove(workspace);
            // A reference must not outlive its external workspace. This removes every reference
            // entry with the same Id.
            referenceRemoved = removed && _referenceWorkspaces.RemoveAll(w => w.Id == workspace.Id) > 0;
        }

        // The registry is rewritten only when the removed entry was persistent.
        if (removed && shouldSave)
        {
            await SaveExternalWorkspacesAsync(ct);
        }

        // The reference file is rewritten only if a reference was actually dropped.
        if (referenceRemoved)
        {
            await SaveReferenceWorkspacesAsync(ct);
        }

        return removed;
    }

    #endregion

    #region Internal Workspaces

    /// <summary>
    /// Steps run in order: build the Id, create the folders, write workspace.json, add to the list,
    /// then rewrite the registry of Ids.
    /// </summary>
    public async Task<UnifiedWorkspace> CreateInternalAsync(
        string name,
        string? description = null,
        CancellationToken ct = default)
    {
        // Rejects blank names. Otherwise GenerateInternalId would produce an Id made of only a
        // dash and a timestamp.
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Name cannot be empty", nameof(name));

        // The Id contains a seconds timestamp. The same name created twice within one second
        // therefore produces the same Id and fails the existence check below.
        var id = GenerateInternalId(name);
        // The folder name is the Id, not the display name, so renaming later never moves the
        // directory.
        var path = Path.Combine(_rootPath, "workspaces", id);

        // Uniqueness is checked on disk, not in the list. A stray folder with this Id also blocks
        // creation.
        if (Directory.Exists(path))
            throw new InvalidOperationException($"Workspace '{name}' already exists");

        // Internal workspaces never get HasContext or a Type here. Only the fields kept in
        // workspace.json survive a restart.
        var workspace = new UnifiedWorkspace
        {
            Id = id,
            Name = name,
            Path = path,
            Kind = WorkspaceKind.Internal,
            Description = description,
            HasContext = false,
            CreatedAt = DateTimeOffset.UtcNow,
            IsDefault = false
        };

        // Create directory structure
        Directory.CreateDirectory(path);
        // The same three subfolders are created for the default workspace in
        // EnsureDefaultInternalWorkspaceAsync.
        Directory.CreateDirectory(Path.Combine(path, "files"));
        Directory.CreateDirectory(Path.Combine(path, "cache"));
        Directory.CreateDirectory(Path.Combine(path, "data"));

        // workspace.json is written before the Id goes into the registry. On load, an Id without
        // this file would be skipped.
        await SaveInternalWorkspaceInfoAsync(workspace, ct);

        lock (_lock)
        {
            // Added only after the files exist, so path checks never see a workspace whose folder
            // is missing.
            _internalWorkspaces.Add(workspace);
        }
        // Rewrites the registry from a snapshot of every current internal Id.
        await UpdateInternalRegistryAsync(ct);

        return workspace;
    }

    /// <summary>
    /// Matches the Id or the display name. The default workspace is refused with an exception
    /// rather than a false return.
    /// </summary>
    public async Task<bool> DeleteInternalAsync(string nameOrId, CancellationToken ct = default)
    {
        // Declared outside the lock because the directory removal below runs after the lock is
        // released.
        UnifiedWorkspace? workspace;
        lock (_lock)
        {
            // The first match wins if one workspace's Id equals another's name.
            workspace = _internalWorkspaces.FirstOrDefault(w =>
                string.Equals(w.Id, nameOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Name, nameOrId, StringComparison.OrdinalIgnoreCase));

            if (workspace == null)
                return false;

            // Checked before any removal, so a failed attempt leaves the list unchanged.
            if (workspace.IsDefault)
                throw new InvalidOperationException("Cannot delete the default workspace");

            // Removed from memory first, so path checks stop granting access before the folder is
            // deleted.
            _internalWorkspaces.Remove(workspace);
        }

        // Delete directory
        if (Directory.Exists(workspace.Path))
        {
            // Deletes the whole tree, including files, cache and data. A folder that is already
            // gone is not an error.
            Directory.Delete(workspace.Path, recursive: true);
        }

        // Internal workspaces are not removed from the reference list here. The rewritten registry
        // lists only the remaining Ids.
        await UpdateInternalRegistryAsync(ct);

        // True means the entry was removed from memory and the registry rewritten.
        return true;
    }

    #endregion

    #region Path Resolution

    /// <summary>
    /// Only external and internal roots are checked. A path counts as allowed when it is inside, or
    /// equal to, any of them.
    /// </summary>
    public bool IsPathAllowed(string absolutePath)
    {
        // IsWithin expects an already full candidate path, so the input is normalized once here.
        var normalized = Path.GetFullPath(absolutePath);

        // Held for the whole scan, so a workspace removed concurrently is either fully seen or
        // fully gone.
        lock (_lock)
        {
            // Check external workspaces
            if (_externalWorkspaces.Any(w => IsWithin(normalized, w.Path)))
                return true;

            // Check internal workspaces
            if (_internalWorkspaces.Any(w => IsWithin(normalized, w.Path)))
                return true;
        }

        // Anything outside every registered root, such as a sibling folder of a workspace, ends up
        // here.
        return false;
    }

    /// <summary>
    /// It applies the same two tests as IsPathAllowed, so any allowed path is also reported as
    /// writable.
    /// </summary>
    public bool IsPathWritable(string absolutePath)
    {
        // Normalized here for the same reason as in IsPathAllowed.
        var normalized = Path.GetFullPath(absolutePath);

        // External roots are tested first, then internal roots, under the one lock.
        lock (_lock)
        {
            // External workspaces are writable (user's project)
            if (_externalWorkspaces.Any(w => IsWithin(normalized, w.Path)))
                return true;

            // Internal workspaces are writable
            if (_internalWorkspaces.Any(w => IsWithin(normalized, w.Path)))
                return true;
        }

        // A path outside every external and internal root is not writable.
        return false;
    }

    /// <summary>
    /// Returns the first matching workspace in list order, not the one with the deepest root. It
    /// returns null when no root contains the path.
    /// </summary>
    public UnifiedWorkspace? GetWorkspaceForPath(string absolutePath)
    {
        // The full path is computed once and reused for all three scans.
        var normalized = Path.GetFullPath(absolutePath);

        // All three lists are read under the same lock, so the precedence order is applied to a
        // consistent view.
        lock (_lock)
        {
            // Check reference workspaces first - access attribution
            // for paths inside a reference workspace must return the reference,
            // otherwise tools using the enclosing internal workspace would not
            // see the reference grant.
            var referenceMatch = _referenceWorkspaces
                .FirstOrDefault(w => IsWithin(normalized, w.Path));
            // Reference entries are the same objects held in the external or internal lists, so
            // the result still carries its real Kind.
            if (referenceMatch != null)
                return referenceMatch;

            // Check external first (more specific)
            var external = _externalWorkspaces.FirstOrDefault(w => IsWithin(normalized, w.Path));
            // A path inside an external project that is also under an internal root resolves to
            // the external one.
            if (external != null)
                return external;

            // Then internal
            var internalWs = _internalWorkspaces.FirstOrDefault(w => IsWithin(normalized, w.Path));
            // Only internal roots remain at this point. The default workspace's folder is one of
            // them.
            if (internalWs != null)
                return internalWs;
        }

        // Null means the path is outside every registered root.
        return null;
    }
    #endregion

    #region Reference Workspaces

    /// <summary>
    /// Accepts an Id, name or alias, or else a directory path. An unregistered directory is
    /// registered as a persistent external workspace first.
    /// </summary>
    public async Task<UnifiedWorkspace> AddReferenceAsync(string pathOrAliasOrId, CancellationToken ct = default)
    {
        // FindWorkspace does not match on Path. A path to an already registered directory
        // therefore falls to RegisterExternalAsync, which returns the existing entry.
        var workspace = FindWorkspace(pathOrAliasOrId);

        // Auto-register as external if it's a valid directory path
        if (workspace is null)
        {
            // A relative path is checked against the current directory, the same base
            // RegisterExternalAsync uses through GetFullPath.
            if (Directory.Exists(pathOrAliasOrId))
            {
                // Persistent consent means the new external entry also survives a restart, so the
                // reference Id can be resolved on the next load.
                workspace = await RegisterExternalAsync(pathOrAliasOrId, consentLevel: PathConsentLevel.Persistent, ct: ct);
            }
            else
            {
                // A name that matches nothing and is not a directory fails here, without changing
                // any state.
                throw new InvalidOperationException($"Workspace not found: {pathOrAliasOrId}");
            }
        }

        // Compared by Id, so repeated calls never add the same workspace twice.
        lock (_lock)
        {
            if (!_referenceWorkspaces.Any(w => w.Id == workspace.Id))
            {
                _referenceWorkspaces.Add(workspace);
            }
        }

        // Runs even when the entry was already present. In that case it rewrites the same Ids.
        await SaveReferenceWorkspacesAsync(ct);
        return workspace;
    }

    /// <summary>
    /// Unlike FindWorkspace, this lookup also matches Path. Only the reference grant is dropped and
    /// the workspace stays registered.
    /// </summary>
    public async Task<bool> RemoveReferenceAsync(string pathOrAliasOrId, CancellationToken ct = default)
    {
        bool removed;
        lock (_lock)
        {
            // Matches in order of the list. The first entry that equals on Id, Name, Alias or Path
            // is removed.
            var reference = _referenceWorkspaces.FirstOrDefault(w =>
                string.Equals(w.Id, pathOrAliasOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Name, pathOrAliasOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Alias, pathOrAliasOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Path, pathOrAliasOrId, StringComparison.OrdinalIgnoreCase));

            // An unknown value returns false and leaves the file untouched.
            if (reference is null)
                return false;

            removed = _referenceWorkspaces.Remove(reference);
        }

        // The file is rewritten only after a real removal.
        if (removed)
            await SaveReferenceWorkspacesAsync(ct);

        return removed;
    }

    /// <summary>
    /// Records are replaced rather than mutated. The new instance goes into every list that held
    /// the old one, so Id lookups stay consistent.
    /// </summary>
    public async Task<UnifiedWorkspace> RenameAsync(string nameOrAliasOrId, string newName, CancellationToken ct = default)
    {
        // A blank new name is rejected before any lookup.
        if (string.IsNullOrWhiteSpace(newName))
            throw new ArgumentException("New name cannot be empty", nameof(newName));

        // Found outside the lock and then looked up again by Id inside it. If it was removed in
        // between, FindIndex returns -1 and no list changes.
        var workspace = FindWorkspace(nameOrAliasOrId)
            ?? throw new InvalidOperationException($"Workspace not found: {nameOrAliasOrId}");

        // Create updated workspace (records are immutable)
        UnifiedWorkspace updated;

        // The list updates for the owning list and the reference list happen together, so no
        // reader sees the old record in one and the new one in the other.
        lock (_lock)
        {
            // External names come from the folder or .sln and are recomputed on load, so renaming
            // one changes its Alias instead.
            if (workspace.Kind == WorkspaceKind.External)
            {
                // External workspaces: update Alias
                updated = new UnifiedWorkspace
                {
                    Id = workspace.Id,
                    Name = workspace.Name,
                    Path = workspace.Path,
                    Kind = workspace.Kind,
                    Alias = newName,
                    Description = workspace.Description,
                    Type = workspace.Type,
                    HasContext = workspace.HasContext,
                    CreatedAt = workspace.CreatedAt,
                    IsDefault = workspace.IsDefault,
                    ConsentLevel = workspace.ConsentLevel
                };

                // Replaces by Id rather than by reference, so the record is found even if an equal
                // copy is stored.
                var idx = _externalWorkspaces.FindIndex(w => w.Id == workspace.Id);
                // A negative index means the entry disappeared between the lookup and the lock, so
                // nothing is replaced.
                if (idx >= 0) _externalWorkspaces[idx] = updated;
            }
            else
            {
                // Internal workspaces: update Name
                updated = new UnifiedWorkspace
                {
                    Id = workspace.Id,
                    Name = newName,
                    Path = workspace.Path,
                    Kind = workspace.Kind,
                    Alias = workspace.Alias,
                    Description = workspace.Description,
                    Type = workspace.Type,
                    HasContext = workspace.HasContext,
                    CreatedAt = workspace.CreatedAt,
                    IsDefault = workspace.IsDefault,
                    ConsentLevel = workspace.ConsentLevel
                };

                // The folder and Id stay the same. Only the display name stored in workspace.json
                // changes.
                var idx = _internalWorkspaces.FindIndex(w => w.Id == workspace.Id);
                // Skipped when the entry was deleted concurrently.
                if (idx >= 0) _internalWorkspaces[idx] = updated;
            }

            // Also update in reference workspaces if present
            var refIdx = _referenceWorkspaces.FindIndex(w => w.Id == workspace.Id);
            // Keeps GetWorkspaceForPath and ReferenceWorkspaces returning the renamed record.
            if (refIdx >= 0) _referenceWorkspaces[refIdx] = updated;
        }

        // Save outside lock
        if (workspace.Kind == WorkspaceKind.External)
        {
            // The external registry stores the Alias, which is the field that changed.
            await SaveExternalWorkspacesAsync(ct);
        }
        else
        {
            // Only workspace.json changes. The internal registry stores Ids, which a rename leaves
            // as they are.
            await SaveInternalWorkspaceInfoAsync(updated, ct);
        }

        // The returned record is the new instance, not the one that was found.
        return updated;
    }

    #endregion

    #region Path Security

    /// <summary>
    /// Turns a workspace-relative path into an absolute path and rejects one that escapes the
    /// workspace root. Absolute input is checked against every registered root instead.
    /// </summary>
    public string ResolvePath(UnifiedWorkspace workspace, string relativePath)
    {
        // Null and path-less workspaces fail with distinct exceptions before any path work.
        if (workspace is null)
            throw new ArgumentNullException(nameof(workspace));

        if (string.IsNullOrWhiteSpace(workspace.Path))
        {
            throw new InvalidOperationException("Workspace has no path configured");
        }

        // A blank relative path returns the workspace root exactly as stored, without normalizing
        // it.
        if (string.IsNullOrWhiteSpace(relativePath))
            return workspace.Path;

        // A trailing separator is added so the root reads as a directory prefix. IsWithin trims it
        // again before comparing.
        var basePath = Path.GetFullPath(workspace.Path);
        var normalizedBasePath = basePath.EndsWith(Path.DirectorySeparatorChar)
            ? basePath
            : basePath + Path.DirectorySeparatorChar;

        // Handle absolute paths - validate they're within allowed workspace
        if (Path.IsPathRooted(relativePath))
        {
            // An absolute path only has to be inside some external or internal workspace, not
            // necessarily the one passed in.
            var normalizedAbsolute = Path.GetFullPath(relativePath);
            // Uses IsPathAllowed, which locks and scans both lists.
            if (!IsPathAllowed(normalizedAbsolute))
            {
                throw new UnauthorizedAccessException($"Access to path '{normalizedAbsolute}' is not allowed");
            }
            return normalizedAbsolute;
        }

        // GetFullPath collapses ".." segments before the check. For example, base "C:\ws" with
        // "..\other\a.txt" becomes "C:\other\a.txt", which fails the check below.
        var resolved = Path.GetFullPath(Path.Combine(basePath, relativePath));

        // Relative input has to stay under the given workspace's own root, even if it would land
        // inside another registered workspace.
        if (!IsWithin(resolved, normalizedBasePath))
        {
            throw new UnauthorizedAccessException($"Path traversal detected: {relativePath}");
        }

        // Returns the normalized absolute path, with any "." or ".." segments already resolved.
        return resolved;
    }

    /// <summary>
    /// Checks if a target path is within a root path.
    /// Internal-visible for testability.
    /// </summary>
    internal static bool IsWithin(string candidateFull, string rootPath)
    {
        // A null or empty argument on either side means not contained, rather than an exception
        // from GetFullPath.
        if (string.IsNullOrEmpty(rootPath) || string.IsNullOrEmpty(candidateFull))
            return false;

        // Trailing separators are trimmed so "C:\proj\" and "C:\proj" compare equal.
        var normalizedRoot = Path.GetFullPath(rootPath).TrimEnd(
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // The candidate is only trimmed, not normalized, so callers must pass a full path, as
        // every caller in this class does.
        var normalizedCandidate = candidateFull.TrimEnd(
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        // Comparison ignores case. Adding the separator stops "C:\proj" from matching
        // "C:\project", since "C:\project" does not start with "C:\proj\".
        var lexicalMatch =
            string.Equals(normalizedCandidate, normalizedRoot, StringComparison.OrdinalIgnoreCase) ||
            normalizedCandidate.StartsWith(normalizedRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

        // Returning here avoids any disk access for paths whose text is plainly elsewhere.
        if (!lexicalMatch)
            return false; // Outside root, no IO needed

        // Only perform the canonical containment check when the
        // workspace root actually exists on disk.
        var fullRoot = Path.GetFullPath(rootPath);
        // A root missing from disk has nothing to canonicalize, so the text match alone decides
        // and returns true.
        if (!Directory.Exists(fullRoot))
            return true;

        // When the root exists, the final answer comes from CanonicalPath.IsContainedWithin on the
        // untrimmed candidate and the full root.
        return CanonicalPath.IsContainedWithin(candidateFull, fullRoot);
    }

    #endregion

    #region Private Helpers

    /// <summary>
    /// Looks up externals first and internals second. Path is not matched, and Alias is tried only
    /// on externals.
    /// </summary>
    private UnifiedWorkspace? FindWorkspace(string nameOrAliasOrId)
    {
        lock (_lock)
        {
            // An external whose Name equals an internal's Id or name takes precedence.
            var external = _externalWorkspaces.FirstOrDefault(w =>
                string.Equals(w.Id, nameOrAliasOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Name, nameOrAliasOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Alias, nameOrAliasOrId, StringComparison.OrdinalIgnoreCase));

            if (external != null) return external;

            return _internalWorkspaces.FirstOrDefault(w =>
                string.Equals(w.Id, nameOrAliasOrId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(w.Name, nameOrAliasOrId, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Loads the external registry. Entries whose directory no longer exists are skipped, so they
    /// drop out of the file at the next save.
    /// </summary>
    private async Task LoadExternalWorkspacesAsync(CancellationToken ct)
    {
        var registryPath = Path.Combine(_rootPath, "global", "external-workspaces.json");
        // A missing file is a first run, not an error. The list stays empty.
        if (!File.Exists(registryPath))
            return;

        // Only JSON errors are swallowed. Read failures propagate out of InitializeAsync.
        try
        {
            var json = await Polyfill.ReadAllTextAsync(registryPath, ct);
            // Null or missing "workspaces" leaves the list empty.
            var registry = JsonSerializer.Deserialize<StoredExternalWorkspaces>(json, JsonOptions);

            if (registry?.Workspaces is not null)
            {
                lock (_lock)
                {
                    // Every restored entry is marked persistent, since only persistent entries are
                    // ever written to this file.
                    foreach (var item in registry.Workspaces)
                    {
                        // The existence check also guards the name and type detection, which read
                        // the directory.
                        if (Directory.Exists(item.Path))
                        {
                            // Id, Name, Type and HasContext are recomputed from the path. The same
                            // path hashes to the same Id, so stored reference Ids still resolve.
                            _externalWorkspaces.Add(new UnifiedWorkspace
                            {
                                Id = GenerateExternalId(item.Path),
                                Name = DetectWorkspaceName(item.Path),
                                Path = item.Path,
                                Kind = WorkspaceKind.External,
                                Alias = item.Alias,
                                Type = DetectWorkspaceType(item.Path),
                                HasContext = Directory.Exists(Path.Combine(item.Path, ".context")),
                                CreatedAt = item.RegisteredAt,
                                ConsentLevel = PathConsentLevel.Persistent
                            });
                        }
                    }
                }
            }
        }
        catch (JsonException)
        {
            // Corrupted registry, start fresh
        }
    }

    /// <summary>
    /// Overwrites the whole file from a snapshot of every persistent external entry, so a removed
    /// or session-only entry disappears from it.
    /// </summary>
    private async Task SaveExternalWorkspacesAsync(CancellationToken ct)
    {
        var registryPath = Path.Combine(_rootPath, "global", "external-workspaces.json");

        List<StoredExternalWorkspace> persistedWorkspaces;
        // The snapshot is taken under the lock. Serializing and writing happen after it is
        // released.
        lock (_lock)
        {
            // The stored CreatedAt becomes "registeredAt" and comes back as CreatedAt on load.
            persistedWorkspaces = _externalWorkspaces
                .Where(w => w.ConsentLevel == PathConsentLevel.Persistent)
                .Select(w => new StoredExternalWorkspace
                {
                    Path = w.Path,
                    Alias = w.Alias,
                    RegisteredAt = w.CreatedAt
                })
                .ToList();
        }

        var registry = new StoredExternalWorkspaces { Workspaces = persistedWorkspaces };

        var json = JsonSerializer.Serialize(registry, JsonOptions);
        // The "global" folder must already exist. InitializeAsync creates it.
        await Polyfill.WriteAllTextAsync(registryPath, json, ct);
    }

    /// <summary>
    /// Loads Ids from the internal registry, then reads each workspace's own workspace.json. An Id
    /// whose file is missing or corrupt is skipped.
    /// </summary>
    private async Task LoadInternalWorkspacesAsync(CancellationToken ct)
    {
        var registryPath = Path.Combine(_rootPath, "global", "internal-workspaces.json");
        // With no registry file, the list stays empty and EnsureDefaultInternalWorkspaceAsync
        // creates the default.
        if (!File.Exists(registryPath))
            return;

        try
        {
            var json = await Polyfill.ReadAllTextAsync(registryPath, ct);
            var registry = JsonSerializer.Deserialize<InternalWorkspacesRegistry>(json, JsonOptions);

            if (registry?.WorkspaceIds is not null)
            {
                // The lock is taken per entry, because awaiting inside a lock is not allowed.
                foreach (var id in registry.WorkspaceIds)
                {
                    // Returns null for a missing or unparsable workspace.json, so one bad
                    // workspace does not stop the rest from loading.
                    var workspace = await LoadInternalWorkspaceAsync(id, ct);
                    if (workspace is not null)
                    {
                        lock (_lock)
                        {
                            _internalWorkspaces.Add(workspace);
                        }
                    }
                }
            }
        }
        catch (JsonException)
        {
            // Corrupted registry, ignore
        }
    }

    /// <summary>
    /// The path is rebuilt from the root and the stored Id, so moving the root folder does not
    /// invalidate loaded workspaces.
    /// </summary>
    private async Task<UnifiedWorkspace?> LoadInternalWorkspaceAsync(string id, CancellationToken ct)
    {
        var infoPath = Path.Combine(_rootPath, "workspaces", id, "workspace.json");
        // An Id in the registry without its workspace.json yields null instead of an exception.
        if (!File.Exists(infoPath))
            return null;

        try
        {
            var json = await Polyfill.ReadAllTextAsync(infoPath, ct);
            var stored = JsonSerializer.Deserialize<StoredInternalWorkspace>(json, JsonOptions);

            // A JSON literal null deserializes to null and is treated like a missing file.
            if (stored is null) return null;

            // HasContext is always false for internal workspaces, and Type and Alias are not
            // stored.
            return new UnifiedWorkspace
            {
                Id = stored.Id,
                Name = stored.Name,
                Path = Path.Combine(_rootPath, "workspaces", stored.Id),
                Kind = WorkspaceKind.Internal,
                Description = stored.Description,
                HasContext = false,
                CreatedAt = stored.CreatedAt,
                IsDefault = stored.IsDefault
            };
        }
        catch (JsonException)
        {
            // A corrupt workspace.json is skipped like a missing one.
            return null;
        }
    }

    /// <summary>
    /// Runs after the internal load, so a default restored from disk is found and not recreated.
    /// </summary>
    private async Task EnsureDefaultInternalWorkspaceAsync(CancellationToken ct)
    {
        lock (_lock)
        {
            // Any entry marked IsDefault counts, whatever its Id.
            if (_internalWorkspaces.Any(w => w.IsDefault))
                return;
        }

        // The default lives under a fixed "default" folder rather than a generated Id.
        var defaultPath = Path.Combine(_rootPath, "workspaces", "default");
        // CreateDirectory does nothing for folders that already exist, so leftover files under
        // "default" are kept.
        Directory.CreateDirectory(defaultPath);
        Directory.CreateDirectory(Path.Combine(defaultPath, "files"));
        Directory.CreateDirectory(Path.Combine(defaultPath, "cache"));
        Directory.CreateDirectory(Path.Combine(defaultPath, "data"));

        // IsDefault true is what makes DeleteInternalAsync refuse to delete this workspace.
        var defaultWorkspace = new UnifiedWorkspace
        {
            Id = "default",
            Name = "Default",
            Path = defaultPath,
            Kind = WorkspaceKind.Internal,
            Description = "Default internal workspace",
            HasContext = false,
            CreatedAt = DateTimeOffset.UtcNow,
            IsDefault = true
        };

        // The file is written before the list is updated, matching the order in
        // CreateInternalAsync.
        await SaveInternalWorkspaceInfoAsync(defaultWorkspace, ct);

        lock (_lock)
        {
            _internalWorkspaces.Add(defaultWorkspace);
        }
        // The default Id is added to the registry, so the next start finds it through the normal
        // load.
        await UpdateInternalRegistryAsync(ct);
    }

    /// <summary>
    /// Writes only Id, Name, Description, CreatedAt and IsDefault. Path is rebuilt from the Id on
    /// load.
    /// </summary>
    private async Task SaveInternalWorkspaceInfoAsync(UnifiedWorkspace workspace, CancellationToken ct)
    {
        // The workspace folder must already exist. Both callers create it before calling this.
        var infoPath = Path.Combine(workspace.Path, "workspace.json");
        var stored = new StoredInternalWorkspace
        {
            Id = workspace.Id,
            Name = workspace.Name,
            Description = workspace.Description,
            CreatedAt = workspace.CreatedAt,
            IsDefault = workspace.IsDefault
        };

        var json = JsonSerializer.Serialize(stored, JsonOptions);
        await Polyfill.WriteAllTextAsync(infoPath, json, ct);
    }

    /// <summary>
    /// Rewrites the registry with the Ids currently in memory, in list order.
    /// </summary>
    private async Task UpdateInternalRegistryAsync(CancellationToken ct)
    {
        List<string> workspaceIds;
        lock (_lock)
        {
            // Snapshot under the lock. Serializing and writing happen after it is released.
            workspaceIds = _internalWorkspaces.Select(w => w.Id).ToList();
        }

        var registry = new InternalWorkspacesRegistry { WorkspaceIds = workspaceIds };

        var registryPath = Path.Combine(_rootPath, "global", "internal-workspaces.json");
        var json = JsonSerializer.Serialize(registry, JsonOptions);
        // Overwrites the previous file in full.
        await Polyfill.WriteAllTextAsync(registryPath, json, ct);
    }

    // Persistent reference-workspace registry.
    private async Task LoadReferenceWorkspacesAsync(CancellationToken ct)
    {
        // An absent file leaves the reference list empty.
        if (!File.Exists(_referenceWorkspacesFile))
            return;

        try
        {
            var json = await Polyfill.ReadAllTextAsync(_referenceWorkspacesFile, ct);
            var registry = JsonSerializer.Deserialize<StoredReferenceWorkspaces>(json, JsonOptions);

            // The lock is held for the whole loop. FindWorkspace locks again, which works because
            // C# locks are reentrant.
            if (registry?.WorkspaceIds is not null)
            {
                lock (_lock)
                {
                    foreach (var id in registry.WorkspaceIds)
                    {
                        // Resolves by Id, name or alias. An Id whose workspace was not loaded,
                        // such as an external whose folder vanished, is silently dropped.
                        var workspace = FindWorkspace(id);
                        // Duplicate Ids in the file are added only once.
                        if (workspace is not null && !_referenceWorkspaces.Any(w => w.Id == id))
                        {
                            _referenceWorkspaces.Add(workspace);
                        }
                    }
                }
            }
        }
        catch (JsonException)
        {
            // Corrupted registry, ignore
        }
    }

    /// <summary>
    /// Stores Ids only. On load, LoadReferenceWorkspacesAsync turns them back into the records held
    /// in the external and internal lists.
    /// </summary>
    private async Task SaveReferenceWorkspacesAsync(CancellationToken ct)
    {
        List<string> workspaceIds;
        lock (_lock)
        {
            workspaceIds = _referenceWorkspaces.Select(w => w.Id).ToList();
        }

        var registry = new StoredReferenceWorkspaces { WorkspaceIds = workspaceIds };

        var json = JsonSerializer.Serialize(registry, JsonOptions);
        // Overwrites the file in full, so it always mirrors the current in-memory list.
        await Polyfill.WriteAllTextAsync(_referenceWorkspacesFile, json, ct);
    }

    /// <summary>
    /// Generates a stable ID for external workspaces using FNV-1a,
    /// which is deterministic across service restarts.
    /// </summary>
    private static string GenerateExternalId(string path)
    {
        // Normalize path for deterministic hashing
        var normalized = path.ToLowerInvariant().Replace('/', '\\');
        // Lowercasing and using one separator make "C:/Repo" and "c:\repo" hash alike.
        var hash = StableHash(normalized);
        // Formatted as eight lowercase hex digits after "ext-", zero-padded so every external Id
        // has the same length.
        return $"ext-{hash:x8}";
    }

    /// <summary>FNV-1a deterministic string hash so external workspace
    /// IDs survive service restarts (registry-lookup consistency).</summary>
    private static uint StableHash(string input)
    {
        // Hashes each UTF-16 code unit by XOR and then multiply. It relies on uint multiplication
        // wrapping modulo 2^32.
        const uint offsetBasis = 2166136261u;
        const uint prime = 16777619u;
        uint hash = offsetBasis;
        // An empty input returns the offset basis unchanged.
        foreach (var ch in input)
        {
            // XOR comes before the multiply, which is the order FNV-1a uses.
            hash ^= ch;
            hash *= prime;
        }
        return hash;
    }

    /// <summary>
    /// Lowercases the name, turns spaces and underscores into dashes, keeps only letters, digits
    /// and dashes, then appends the Unix seconds in hex.
    /// </summary>
    private static string GenerateInternalId(string name)
    {
        // Slugify + timestamp for uniqueness
        var slug = name.ToLowerInvariant()
            .Replace(' ', '-')
            .Replace('_', '-');

        // Remove invalid chars
        slug = new string(slug.Where(c => char.IsLetterOrDigit(c) || c == '-').ToArray());

        // Second resolution: two calls with the same name in the same second return the same Id.
        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // For example, "My Project_1!" gives the slug "my-project-1". A seconds value of 255 would
        // then produce "my-project-1-ff".
        return $"{slug}-{timestamp:x}";
    }

    /// <summary>
    /// Only the top-level folder is searched. Exactly one .sln names the workspace, while none or
    /// several fall back to the folder name.
    /// </summary>
    private static string DetectWorkspaceName(string path)
    {
        // Try to find solution file
        var slnFiles = Directory.GetFiles(path, "*.sln");
        // With two solution files there is no single choice, so the folder name is used.
        if (slnFiles.Length == 1)
            return Path.GetFileNameWithoutExtension(slnFiles[0]);

        // Fall back to directory name
        return new DirectoryInfo(path).Name;
    }

    /// <summary>
    /// The checks run in a fixed order and the first hit wins. A .csproj is looked for only when a
    /// .git folder exists.
    /// </summary>
    private static WorkspaceType DetectWorkspaceType(string path)
    {
        // A .git folder is treated as a directory. A .git file, as used by worktrees, fails this
        // Directory.Exists test.
        if (Directory.Exists(Path.Combine(path, ".git")))
        {
            if (Directory.GetFiles(path, "*.sln").Length > 0)
                return WorkspaceType.DotNet;
            if (Directory.GetFiles(path, "*.csproj").Length > 0)
                return WorkspaceType.CSharp;
            if (File.Exists(Path.Combine(path, "package.json")))
                return WorkspaceType.JavaScript;
            // A repository with none of the markers above is classed as plain Git.
            return WorkspaceType.Git;
        }

        if (Directory.GetFiles(path, "*.sln").Length > 0)
            return WorkspaceType.DotNet;

        if (File.Exists(Path.Combine(path, "package.json")))
            return WorkspaceType.JavaScript;

        // Without .git, a folder holding only .csproj files falls through to General.
        return WorkspaceType.General;
    }

    /// <summary>
    /// Only the "~/" and "~\" prefixes are expanded. Any other path, including a bare "~", is
    /// resolved against the current directory by GetFullPath.
    /// </summary>
    internal static string ExpandPath(string path)
    {
        if (path.StartsWith("~/") || path.StartsWith("~\\"))
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The remainder after the two-character prefix is joined to the home folder. For
            // example, "~/ai" becomes "<home>/ai".
            return Path.Combine(home, path.Substring(2));
        }
        return Path.GetFullPath(path);
    }

    #endregion

    #region Stored Types

    /// <summary>
    /// The shape of external-workspaces.json: a "workspaces" array.
    /// </summary>
    private sealed class StoredExternalWorkspaces
    {
        public List<StoredExternalWorkspace> Workspaces { get; set; } = new();
    }

    /// <summary>
    /// Only path, alias and registration time are stored. Everything else is recomputed from the
    /// directory on load.
    /// </summary>
    private sealed class StoredExternalWorkspace
    {
        public required string Path { get; set; }
        public string? Alias { get; set; }
        public DateTimeOffset RegisteredAt { get; set; }
    }

    /// <summary>
    /// The shape of internal-workspaces.json: an ordered list of folder Ids.
    /// </summary>
    private sealed class InternalWorkspacesRegistry
    {
        public List<string> WorkspaceIds { get; set; } = new();
    }

    /// <summary>
    /// The contents of each internal workspace.json. The path is not stored because it is derived
    /// from the Id.
    /// </summary>
    private sealed class StoredInternalWorkspace
    {
        public required string Id { get; set; }
        public required string Name { get; set; }
        public string? Description { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        /// <summary>
        /// Read by EnsureDefaultInternalWorkspaceAsync to decide whether a default already exists.
        /// </summary>
        public bool IsDefault { get; set; }
    }

    // Persistent reference-workspace registry.
    private sealed class StoredReferenceWorkspaces
    {
        /// <summary>
        /// Ids here may name external or internal workspaces. FindWorkspace resolves both kinds.
        /// </summary>
        public List<string> WorkspaceIds { get; set; } = new();
    }

    #endregion
}
