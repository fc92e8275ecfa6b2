using System;
using System.IO;

namespace IF.Assistant.Core;

/// <summary>
/// Polyfill for Path.GetRelativePath, which .NET Standard 2.0 lacks; works by building file URIs
/// and letting Uri.MakeRelativeUri compute the difference.
/// </summary>
internal static class PathPolyfills
{
    public static string GetRelativePath(string relativeTo, string path)
    {
        // Null and empty are both rejected; Path.GetFullPath would otherwise fail or resolve
        // against the current directory.
        if (string.IsNullOrEmpty(relativeTo))
            throw new ArgumentNullException(nameof(relativeTo));
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        // Resolve both paths to full paths first to handle any relative path components
#pragma warning disable MA0002
        relativeTo = Path.GetFullPath(relativeTo);
        path = Path.GetFullPath(path);
#pragma warning restore MA0002

        // Normalize path separators
        relativeTo = relativeTo.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

        // Ensure relativeTo ends with separator for proper URI creation
        if (!relativeTo.EndsWith(Path.DirectorySeparatorChar.ToString()))
            relativeTo += Path.DirectorySeparatorChar;

        // Create file URIs and compute relative path
        var baseUri = new Uri(relativeTo);
        // A target that is a directory without a trailing separator is treated as a file name, so
        // "/a/b" against base "/a/" yields "b".
        var targetUri = new Uri(path);

        // If the schemes differ, we can't compute relative path
        if (baseUri.Scheme != targetUri.Scheme)
            return path;

        // MakeRelativeUri escapes characters such as spaces; unescaping restores them, e.g.
        // "my%20file.txt" becomes "my file.txt".
        var relativeUri = baseUri.MakeRelativeUri(targetUri);
        // An absolute result (e.g., different drives on Windows) means no relative path exists
        if (relativeUri.IsAbsoluteUri)
            return path;
        var relativePath = Uri.UnescapeDataString(relativeUri.ToString());

        // Convert forward slashes back to platform-appropriate separator
        if (Path.DirectorySeparatorChar != '/')
            relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar);

        return relativePath;
    }
}
