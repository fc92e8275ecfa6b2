using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IF.Assistant.Core;

/// <summary>
/// Provides cross-platform path validation utilities for security and compatibility.
/// Handles Windows reserved names (NUL, CON, PRN, etc.).
/// </summary>
public static class PathValidation
{
    /// <summary>
    /// Windows reserved device names that cannot be used as file or directory names.
    /// These names are reserved by Windows regardless of extension and case.
    /// </summary>
    private static readonly HashSet<string> WindowsReservedNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "nul", "con", "prn", "aux",
        "com1", "com2", "com3", "com4", "com5", "com6", "com7", "com8", "com9",
        "lpt1", "lpt2", "lpt3", "lpt4", "lpt5", "lpt6", "lpt7", "lpt8", "lpt9"
    };

    /// <summary>
    /// Checks if the last segment of a path is a Windows reserved filename.
    /// </summary>
    /// <param name="path">The path to check</param>
    /// <returns>True if the path contains a reserved name, false otherwise</returns>
    public static bool IsWindowsReservedName(string path)
    {
        // Null and empty paths are never treated as reserved.
        if (string.IsNullOrEmpty(path))
            return false;

        // Only the last segment is checked, and only the part before the last dot, so
        // "dir/con.txt" matches while "con/file.txt" does not. "con.tar.gz" yields "con.tar" and
        // does not match.
        var name = Path.GetFileNameWithoutExtension(path);
        return WindowsReservedNames.Contains(name);
    }

    /// <summary>
    /// Checks if a filename (without directory path) is a Windows reserved name.
    /// </summary>
    /// <param name="fileName">The filename to check (without directory path)</param>
    /// <returns>True if the filename is reserved, false otherwise</returns>
    public static bool IsReservedFileName(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return false;

        var name = Path.GetFileNameWithoutExtension(fileName);
        return WindowsReservedNames.Contains(name);
    }

    /// <summary>
    /// Filters out Windows reserved filenames from a collection of paths.
    /// </summary>
    /// <param name="paths">Collection of paths to filter</param>
    /// <returns>Filtered paths excluding Windows reserved names</returns>
    public static IEnumerable<string> FilterReservedPaths(IEnumerable<string> paths)
    {
        // Filtering is lazy; the predicate runs when the result is enumerated.
        return paths.Where(p => !IsWindowsReservedName(p));
    }

    /// <summary>
    /// Safely gets all directories, filtering out Windows reserved names.
    /// </summary>
    /// <param name="path">The directory path to search</param>
    /// <returns>Directories excluding Windows reserved names</returns>
    public static IEnumerable<string> SafeGetDirectories(string path)
    {
        // Directory.GetDirectories lists eagerly and throws for a missing or inaccessible path
        // before any filtering.
        return FilterReservedPaths(Directory.GetDirectories(path));
    }

    /// <summary>
    /// Safely gets all files, filtering out Windows reserved filenames.
    /// </summary>
    /// <param name="path">The directory path to search</param>
    /// <returns>Files excluding Windows reserved names</returns>
    public static IEnumerable<string> SafeGetFiles(string path)
    {
        return FilterReservedPaths(Directory.GetFiles(path));
    }

    /// <summary>
    /// Safely gets files with search pattern and search option, filtering out Windows reserved names.
    /// </summary>
    /// <param name="path">The directory path to search</param>
    /// <param name="searchPattern">Search pattern (e.g., "*.txt")</param>
    /// <param name="searchOption">Whether to search subdirectories</param>
    /// <returns>Files excluding Windows reserved names</returns>
    public static IEnumerable<string> SafeGetFiles(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        // With AllDirectories, files below a reserved-named directory are kept, since only the
        // last segment is tested.
        return FilterReservedPaths(Directory.GetFiles(path, searchPattern, searchOption));
    }

    /// <summary>
    /// Safely gets directories with search pattern and search option, filtering out Windows reserved names.
    /// </summary>
    /// <param name="path">The directory path to search</param>
    /// <param name="searchPattern">Search pattern (e.g., "node_modules")</param>
    /// <param name="searchOption">Whether to search subdirectories</param>
    /// <returns>Directories excluding Windows reserved names</returns>
    public static IEnumerable<string> SafeGetDirectories(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        // Only the returned directory's own name is tested, not its parent segments.
        return FilterReservedPaths(Directory.GetDirectories(path, searchPattern, searchOption));
    }
}
