namespace IF.AI.Assistant.Abstractions.FileSystem;

/// <summary>
/// File access within a workspace's storage locations.
/// </summary>
public interface IWorkingDirectory
{
	/// <summary>Root path.</summary>
	string RootPath { get; }

	/// <summary>Workspace path.</summary>
	string WorkspacePath { get; }

	/// <summary>Returns the full path for a location and relative path.</summary>
	string GetPath(WorkspaceLocation location, string relativePath = "");

	/// <summary>Returns the full global path.</summary>
	string GetGlobalPath(string relativePath = "");

	/// <summary>Returns a temporary file path.</summary>
	string GetTempPath(string? fileName = null);

	/// <summary>Reads a text file.</summary>
	Task<string> ReadTextAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default);

	/// <summary>Reads a binary file.</summary>
	Task<byte[]> ReadBytesAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default);

	/// <summary>Reads a JSON file.</summary>
	Task<T> ReadJsonAsync<T>(WorkspaceLocation location, string relativePath, CancellationToken ct = default);

	/// <summary>Writes a text file.</summary>
	Task WriteTextAsync(WorkspaceLocation location, string relativePath, string content, CancellationToken ct = default);

	/// <summary>Writes a binary file.</summary>
	Task WriteBytesAsync(WorkspaceLocation location, string relativePath, byte[] content, CancellationToken ct = default);

	/// <summary>Writes a JSON file.</summary>
	Task WriteJsonAsync<T>(WorkspaceLocation location, string relativePath, T value, CancellationToken ct = default);

	/// <summary>Appends text to a file.</summary>
	Task AppendTextAsync(WorkspaceLocation location, string relativePath, string content, CancellationToken ct = default);

	/// <summary>Deletes a file.</summary>
	Task<bool> DeleteFileAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default);

	/// <summary>True when the file exists.</summary>
	Task<bool> FileExistsAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default);

	/// <summary>Copies a file.</summary>
	Task CopyFileAsync(
		WorkspaceLocation sourceLocation,
		string sourcePath,
		WorkspaceLocation destLocation,
		string destPath,
		bool overwrite = false,
		CancellationToken ct = default);

	/// <summary>Moves a file.</summary>
	Task MoveFileAsync(
		WorkspaceLocation sourceLocation,
		string sourcePath,
		WorkspaceLocation destLocation,
		string destPath,
		bool overwrite = false,
		CancellationToken ct = default);

	/// <summary>Lists files.</summary>
	Task<IReadOnlyList<string>> ListFilesAsync(
		WorkspaceLocation location,
		string relativePath = "",
		string pattern = "*",
		bool recursive = false,
		CancellationToken ct = default);

	/// <summary>Lists directories.</summary>
	Task<IReadOnlyList<string>> ListDirectoriesAsync(WorkspaceLocation location, string relativePath = "", CancellationToken ct = default);

	/// <summary>Creates a directory.</summary>
	Task CreateDirectoryAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default);

	/// <summary>Deletes a directory.</summary>
	Task<bool> DeleteDirectoryAsync(WorkspaceLocation location, string relativePath, bool recursive = true, CancellationToken ct = default);

	/// <summary>True when the directory exists.</summary>
	Task<bool> DirectoryExistsAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default);

	/// <summary>Returns file metadata.</summary>
	Task<FileMetadata> GetFileInfoAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default);

	/// <summary>Returns the size of a directory.</summary>
	Task<long> GetDirectorySizeAsync(WorkspaceLocation location, string relativePath = "", CancellationToken ct = default);

	/// <summary>Cleans the cache.</summary>
	Task<long> CleanCacheAsync(TimeSpan? maxAge = default, CancellationToken ct = default);

	/// <summary>Cleans temporary files.</summary>
	Task CleanTempAsync(CancellationToken ct = default);

	/// <summary>Returns disk usage.</summary>
	Task<DiskUsage> GetUsageAsync(CancellationToken ct = default);
}
