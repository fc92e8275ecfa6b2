using System;
using System.IO;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Path utility polyfills for netstandard2.0 compatibility.
/// </summary>
internal static class PathPolyfills
{
	/// <summary>
	/// Computes the relative path from a base directory to a target path.
	/// Polyfill for Path.GetRelativePath which is unavailable in netstandard2.0.
	/// </summary>
	public static string GetRelativePath(string relativeTo, string path)
	{
		// Empty strings throw ArgumentNullException as well, matching the null case.
		if (string.IsNullOrEmpty(relativeTo)) throw new ArgumentNullException(nameof(relativeTo));
		if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

		relativeTo = Path.GetFullPath(relativeTo);
		path = Path.GetFullPath(path);

		relativeTo = relativeTo.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
		path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

		// A trailing separator makes the base a directory URI; without it MakeRelativeUri would
		// resolve against the parent.
		if (!relativeTo.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			relativeTo += Path.DirectorySeparatorChar;
		}

		var baseUri = new Uri(relativeTo);
		var pathUri = new Uri(path);

		// Paths of different schemes or roots (drives on Windows) have no relative form, so the
		// absolute target is returned.
		if (baseUri.Scheme != pathUri.Scheme ||
			!string.Equals(Path.GetPathRoot(relativeTo), Path.GetPathRoot(path), StringComparison.OrdinalIgnoreCase)) return path;

		var relativeUri = baseUri.MakeRelativeUri(pathUri);
		// Uri escapes characters such as spaces, so the result is unescaped back to a file path.
		var relativePath = Uri.UnescapeDataString(relativeUri.ToString());

		if (Path.DirectorySeparatorChar != '/')
		{
			relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar);
		}

		return relativePath;
	}
}
