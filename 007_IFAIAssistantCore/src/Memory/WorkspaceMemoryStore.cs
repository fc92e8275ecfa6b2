using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using IF.AI.Assistant.Abstractions.Memory;

namespace IF.AI.Assistant.Core.Memory;

/// <summary>
/// Process-wide cache of per-workspace <see cref="LocalWorkspaceMemory"/> instances, keyed
/// by the canonicalised absolute workspace path.
/// </summary>
/// <remarks>
/// <para>
/// The assistant supports multiple concurrent live sessions. Allocating a fresh
/// <see cref="LocalWorkspaceMemory"/> per conversation would mean that two sessions
/// working in the same folder fight over the same <c>.ai/memory.md</c> file and could
/// drop each other's writes. This store guarantees a single instance per workspace path
/// for the lifetime of the store, so all sessions share the same lock and the same
/// in-memory state.
/// </para>
/// <para>
/// Path keys are normalised with <see cref="System.IO.Path.GetFullPath(string)"/> and a
/// platform-specific case-comparer, so callers do not have to worry about relative paths,
/// trailing slashes, or case differences on case-insensitive filesystems.
/// </para>
/// </remarks>
public sealed class WorkspaceMemoryStore
{
    /// <summary>
    /// Windows and macOS paths are compared ignoring case; every other platform compares them
    /// exactly.
    /// </summary>
    private static readonly StringComparer PathComparer =
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
            ? StringComparer.OrdinalIgnoreCase
            : StringComparer.Ordinal;

    /// <summary>
    /// Values are Lazy so that when GetOrAdd races and builds several wrappers, only the stored one
    /// is ever evaluated and a single instance is created per key.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<LocalWorkspaceMemory>> _memories = new(PathComparer);

    /// <summary>
    /// Get or create the shared <see cref="IWorkspaceMemory"/> instance for the given
    /// workspace path. The returned instance is cached for the lifetime of this store.
    /// </summary>
    public IWorkspaceMemory GetOrCreate(string path) => GetOrCreateLocal(path);

    internal LocalWorkspaceMemory GetOrCreateLocal(string path)
    {
        // A null path is treated as an empty string, which then goes through the same
        // normalisation and fallback.
        path ??= string.Empty;

        var key = NormalizeKey(path);
        // ExecutionAndPublication runs the factory once even under concurrent callers; if it
        // throws, the entry is removed so that a later call for the same key builds it again.
        var lazy = _memories.GetOrAdd(
                key,
                _ => new Lazy<LocalWorkspaceMemory>(
                    () =>
                    {
                        // The instance is built from the caller's path as given, not the
                        // normalised key, so the first caller's form is the one kept.
                        var memory = new LocalWorkspaceMemory(path);
                        memory.RefreshContext();
                        return memory;
                    },
                    LazyThreadSafetyMode.ExecutionAndPublication));
        try
        {
            return lazy.Value;
        }
        catch
        {
            _memories.TryRemove(new KeyValuePair<string, Lazy<LocalWorkspaceMemory>>(key, lazy));
            throw;
        }
    }

    /// <summary>
    /// Number of distinct workspace paths currently cached.
    /// </summary>
    internal int Count => _memories.Count;

    private static string NormalizeKey(string path)
    {
        // Resolve to an absolute path so callers can pass relative forms and still hit
        // the same cache entry. Path.GetFullPath can throw for malformed paths; fall back
        // to the raw string in that case.
        string full;
        try
        {
            full = Path.GetFullPath(path);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // Relative or otherwise unresolved input falls back here, so such paths only match
            // callers that pass exactly the same string.
            full = path;
        }

        // Strip trailing separators so "/foo/bar" and "/foo/bar/" collapse.
        if (full.Length > 1 && full[full.Length - 1] is '/' or '\\')
        {
            full = full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        return full;
    }
}
