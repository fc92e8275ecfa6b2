using System;
using System.IO;

namespace IF.AI.Assistant.Workspace.Polyfills;

/// <summary>
/// Polyfills for Path.GetRelativePath which is not available in .NET Standard 2.0.
/// </summary>
internal static class PathPolyfills
{
    /// <summary>
    /// Gets the relative path from one path to another.
    /// </summary>
    public static string GetRelativePath(string relativeTo, string path)
    {
        if (string.IsNullOrEmpty(relativeTo)) throw new ArgumentNullException(nameof(relativeTo));
        if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

        // Normalize path separators
        relativeTo = Path.GetFullPath(relativeTo);
        path = Path.GetFullPath(path);

        // Convert to consistent separators
        relativeTo = relativeTo.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

        // Ensure relativeTo ends with separator for proper comparison
        if (!relativeTo.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            relativeTo += Path.DirectorySeparatorChar;
        }

        var relativeToUri = new Uri(relativeTo);
        var pathUri = new Uri(path);

        if (relativeToUri.Scheme != pathUri.Scheme ||
            !string.Equals(Path.GetPathRoot(relativeTo), Path.GetPathRoot(path), StringComparison.OrdinalIgnoreCase))
        {
            // Paths are on different drives (Windows) - return absolute path
            return path;
        }

        var relativeUri = relativeToUri.MakeRelativeUri(pathUri);
        // MakeRelativeUri percent-escapes characters such as spaces, so the result is unescaped
        // back to a plain path.
        var relativePath = Uri.UnescapeDataString(relativeUri.ToString());

        // Convert back to OS separators
        if (Path.DirectorySeparatorChar != '/')
        {
            relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar);
        }

        return relativePath;
    }
}
