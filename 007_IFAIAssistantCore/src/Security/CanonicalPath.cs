using System.Runtime.InteropServices;

namespace IF.AI.Assistant.Core.Security;

/// <summary>
/// Real-path resolution and containment checks that see through "..", symlinks and junctions,
/// so a path cannot escape a root by traversal or by a link.
/// </summary>
public static class CanonicalPath
{
    private static readonly StringComparison PathComparison =
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

    /// <summary>The absolute path with every link resolved; null when it does not exist or cannot be resolved.</summary>
    public static string? ResolveRealPath(string path)
    {
        try
        {
            var full = Path.GetFullPath(path);
            return File.Exists(full) || Directory.Exists(full) ? Resolve(full, 0) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>
    /// True when <paramref name="path"/> is <paramref name="root"/> or lies under it once both are
    /// resolved; for a path that does not exist yet, its nearest existing parent is resolved.
    /// </summary>
    public static bool IsContainedWithin(string path, string root)
    {
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
            return false;
        try
        {
            var realRoot = Resolve(Path.GetFullPath(root), 0).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var realPath = Resolve(Path.GetFullPath(path), 0).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(realPath, realRoot, PathComparison)
                || realPath.StartsWith(realRoot + Path.DirectorySeparatorChar, PathComparison);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return false;
        }
    }

    /// <summary>Walks the path from its root, replacing each link by its resolved target.</summary>
    private static string Resolve(string full, int depth)
    {
        if (depth > 32)
            throw new IOException("Too many levels of symbolic links: " + full);

        var root = Path.GetPathRoot(full) ?? string.Empty;
        var current = root;
        foreach (var part in full.Substring(root.Length).Split(
            new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
        {
            current = Path.Combine(current, part);
            var info = new FileInfo(current);
            if (info.LinkTarget != null)
                current = Resolve(info.ResolveLinkTarget(returnFinalTarget: true)!.FullName, depth + 1);
        }

        return current;
    }
}
