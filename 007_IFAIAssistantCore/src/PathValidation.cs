using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Provides path validation utilities that work around .NET framework bugs with Windows reserved names.
/// </summary>
/// <remarks>
/// The .NET Framework has bugs when enumerating directories containing Windows reserved device names
/// (NUL, CON, PRN, AUX, COM1-9, LPT1-9). This class filters those out to prevent exceptions.
/// See: https://github.com/dotnet/runtime/issues/14328
/// </remarks>
public static class PathValidation
{
	/// <summary>
	/// Names are compared case-insensitively, so "Con" and "CON" both match.
	/// </summary>
	private static readonly HashSet<string> WindowsReservedNames = new(StringComparer.OrdinalIgnoreCase)
	{
		"nul", "con", "prn", "aux",
		"com1", "com2", "com3", "com4", "com5", "com6", "com7", "com8", "com9",
		"lpt1", "lpt2", "lpt3", "lpt4", "lpt5", "lpt6", "lpt7", "lpt8", "lpt9"
	};

	/// <summary>
	/// Checks if a path contains a Windows reserved device name.
	/// </summary>
	/// <param name="path">The path to check.</param>
	/// <returns>True if the path is a reserved name; otherwise, false.</returns>
	public static bool IsWindowsReservedName(string path)
	{
		if (string.IsNullOrEmpty(path)) return false;

		// Only the last path segment is checked with its extension removed, so "nul.txt" counts as
		// reserved while a reserved name in a parent folder does not.
		var fileName = Path.GetFileNameWithoutExtension(path);
		return WindowsReservedNames.Contains(fileName);
	}

	/// <summary>
	/// Checks if a filename (without path) is a Windows reserved device name.
	/// </summary>
	/// <param name="fileName">The filename to check.</param>
	/// <returns>True if the filename is a reserved name; otherwise, false.</returns>
	public static bool IsReservedFileName(string fileName)
	{
		// A name with several dots keeps all but the last extension, so "con.tar.gz" tests
		// "con.tar" and is not reserved.
		if (string.IsNullOrEmpty(fileName)) return false;

		var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
		return WindowsReservedNames.Contains(nameWithoutExtension);
	}

	/// <summary>
	/// Filters a sequence of paths to exclude Windows reserved device names.
	/// </summary>
	/// <param name="paths">The paths to filter.</param>
	/// <returns>A filtered sequence excluding reserved names.</returns>
	public static IEnumerable<string> FilterReservedPaths(IEnumerable<string> paths)
	{
		// Filtering is lazy and runs when the result is enumerated.
		return paths.Where(p => !IsWindowsReservedName(p));
	}

	/// <summary>
	/// Safely enumerates directories, filtering out Windows reserved device names.
	/// </summary>
	/// <param name="path">The directory path to enumerate.</param>
	/// <returns>Directories excluding reserved names.</returns>
	public static IEnumerable<string> SafeGetDirectories(string path)
	{
		// The directory listing itself is built eagerly, so errors from Directory.GetDirectories
		// are thrown here before any filtering.
		return FilterReservedPaths(Directory.GetDirectories(path));
	}

	/// <summary>
	/// Safely enumerates files, filtering out Windows reserved device names.
	/// </summary>
	/// <param name="path">The directory path to enumerate.</param>
	/// <returns>Files excluding reserved names.</returns>
	public static IEnumerable<string> SafeGetFiles(string path)
	{
		return FilterReservedPaths(Directory.GetFiles(path));
	}

	/// <summary>
	/// Safely enumerates files with a search pattern, filtering out reserved names.
	/// </summary>
	public static IEnumerable<string> SafeGetFiles(string path, string searchPattern,
		SearchOption searchOption = SearchOption.TopDirectoryOnly)
	{
		return FilterReservedPaths(Directory.GetFiles(path, searchPattern, searchOption));
	}

	/// <summary>
	/// Safely enumerates directories with a search pattern, filtering out reserved names.
	/// </summary>
	public static IEnumerable<string> SafeGetDirectories(string path, string searchPattern,
		SearchOption searchOption = SearchOption.TopDirectoryOnly)
	{
		return FilterReservedPaths(Directory.GetDirectories(path, searchPattern, searchOption));
	}
}
